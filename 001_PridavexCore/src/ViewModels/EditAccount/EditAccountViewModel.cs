/*
 * Loads the account passed as the navigation parameter into an AccountEditFieldsViewModel seeded
 * with its current names. On update it validates both names, rewrites them in the XML-serialized
 * Token stored under the account's TokenId, and closes the screen. Initialize must run before the
 * update command, because UpdateAsync relies on the fields view model and account that Initialize
 * sets up.
 */
using System.Windows.Input;
using Pridavex.Core.Entity;
using Pridavex.Core.Enums;
using Pridavex.Core.Helpers;
using Pridavex.Core.Resources;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using MvvmCross.Commands;

namespace Pridavex.Core.ViewModels.EditAccount;

/// <summary>
/// Screen for changing the user name and service name of a stored account passed in as the
/// navigation parameter.
/// </summary>
public class EditAccountViewModel : BaseViewModel<EditAccountViewModel.EditAccountParameter>
{
    private readonly IStorageService storageService;
    private readonly ITokenValidationService tokenValidationService;
    private readonly IPromptService promptService;
    private AccountModel accountModel;
    /// <summary>
    /// These labels and placeholders are localized strings, read once when the view model is built.
    /// </summary>
    public string UserNameHint { get; } = Lang.UserName;
    public string UserNameEditHint { get; } = Lang.AccountPlaceholder;
    public string ServiceNameHint { get; } = Lang.ServiceName;
    public string ButtonText { get; } = Lang.Update;
    public AccountEditFieldsViewModel EditFieldsViewModel { get; private set; }
    public ICommand UpdateCommand { get; }

    /// <summary>
    /// Accounts that a re-scan matches by user name keep the name they were added with.
    /// </summary>
    public bool IsUserNameEditingEnabled => accountModel?.AccountType is not (AccountType.AuthAnvilOnDemand or AccountType.AuthAnvilSoftToken);

    public EditAccountViewModel(IStorageService storageService,
        ITokenValidationService tokenValidationService,
        IPromptService promptService)
    {
        this.storageService = storageService;
        this.tokenValidationService = tokenValidationService;
        this.promptService = promptService;
        DisplayTitle = Lang.Edit;
        UpdateCommand = new MvxAsyncCommand(UpdateAsync);
    }

    public override Task Initialize()
    {
        // A missing parameter leaves accountModel null, so no fields view model is created and
        // IsUserNameEditingEnabled evaluates to true.
        accountModel = Parameter?.AccountModel;

        if (accountModel != null)
        {
            EditFieldsViewModel = new AccountEditFieldsViewModel(tokenValidationService, accountModel.AccountType)
            {
                UserName = accountModel.UserName,
                ServiceName = accountModel.ServiceName
            };
        }

        return base.Initialize();
    }

    /// <summary>
    /// Rewrites the names in the stored token; the main list reloads them when it appears again.
    /// </summary>
    private async Task UpdateAsync()
    {
        if (EditFieldsViewModel.ValidateUserName() && EditFieldsViewModel.ValidateServiceName())
        {
            // Only UserName and Service are changed on the Token read back from storage before it
            // is stored again under the same TokenId.
            var tokenBytes = storageService.Retrieve(accountModel.TokenId);
            var token = ObjectSerializerHelper.XmlDeserializeFromBytes<Token>(tokenBytes);
            token.UserName = EditFieldsViewModel.UserName;
            token.Service = EditFieldsViewModel.ServiceName;
            storageService.Store(accountModel.TokenId, ObjectSerializerHelper.XmlSerializeToByte(token));

            // The screen closes only after the store succeeds; failed validation keeps it open and
            // shows an alert instead.
            await NavigationService.Close(this);
        }
        else
        {
            await promptService.ShowAlertDialogAsync(Lang.CheckEnteredInformation, Lang.Error, Lang.Ok);
        }
    }

    /// <summary>
    /// Carries the account to edit; Initialize reads it from Parameter.
    /// </summary>
    public class EditAccountParameter : DefaultViewModelParameter
    {
        public AccountModel AccountModel { get; set; }
    }
}
