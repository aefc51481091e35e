/*
 * Screen view model for adding an account of a type passed in by navigation. Initialize reads the
 * AccountModel from the parameter and sets up the edit fields, hint texts and image for that
 * account type. AddAccountCommand then validates the entered user name and secret key and saves
 * them through AddAccountModel under a loading indicator. It reports the outcome in alert dialogs
 * and, on success, closes a cached QR scan screen when one is open.
 */
using System.Windows.Input;
using Pridavex.Core.Entity;
using Pridavex.Core.Infrastructure;
using Pridavex.Core.Resources;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;

namespace Pridavex.Core.ViewModels.AddAccount;

public class AddAccountViewModel : BaseViewModel<AddAccountViewModel.AddAccountParameter>
{
    private readonly IPromptService promptService;
    private readonly ITokenValidationService tokenValidationService;
    private readonly AddAccountModel model;
    private AccountModel accountModel;
    public string ImageName { get; set; }
    public string HintText { get; set; }
    public string UserEditHintText { get; set; }
    public string SecretKeyEditHint { get; set; }
    public string ButtonText { get; set; } = Lang.Submit;
    public AccountEditFieldsViewModel AccountEditFieldsViewModel { get; set; }
    public ICommand AddAccountCommand { get; }

    public AddAccountViewModel(ITokenService tokenService,
        IPromptService promptService,
        IPushService pushService,
        ITokenValidationService tokenValidationService)
    {
        this.promptService = promptService;
        this.tokenValidationService = tokenValidationService;
        // The model is built here from the injected services rather than injected itself.
        model = new AddAccountModel(tokenService, tokenValidationService, pushService);
        DisplayTitle = Lang.AddAccount;
        AddAccountCommand = new MvxAsyncCommand(AddAccountAsync);
    }

    public override Task Initialize()
    {
        accountModel = Parameter?.AccountModel;

        // With no AccountModel in the parameter, the edit fields, hints and image stay unset.
        if (accountModel != null)
        {
            var (hintText, userEditHintText, secretKeyEditHint) = model.GetHintInfo(accountModel.AccountType);
            AccountEditFieldsViewModel = new AccountEditFieldsViewModel(tokenValidationService, accountModel.AccountType);
            HintText = hintText;
            UserEditHintText = userEditHintText;
            SecretKeyEditHint = secretKeyEditHint;
            ImageName = accountModel.ImageName;
        }

        return base.Initialize();
    }

    private async Task AddAccountAsync()
    {
        // && short-circuits, so the secret key is only validated once the user name passes; either
        // check failing shows the generic error alert without saving.
        if (AccountEditFieldsViewModel.ValidateUserName() && AccountEditFieldsViewModel.ValidateSecretKey())
        {
            ResponseWrapper<AlertConfig, AlertConfig> response;
            // The loading indicator is disposed, and so hidden, when the block ends, before any
            // result dialog appears; the 400 ms delay keeps it on screen at least that long.
            using (promptService.ShowDisposableLoading(Lang.Loading))
            {
                // add artificial delay
                await Task.Delay(400);
                response = await model.SaveAccountAsync(
                    AccountEditFieldsViewModel.UserName,
                    AccountEditFieldsViewModel.SecretKey,
                    accountModel.AccountType);
            }

            if (response.Success)
            {
                // A successful save may still carry an alert for the user, shown before leaving.
                if (response.Result != null)
                    await promptService.ShowAlertDialogAsync(response.Result);

                // Close QR scan if opened, else show success info
                var qrScanViewModel = MvxNavigationCache.GetValueOrDefault<IMvxViewModel>("QRScanViewModel");
                // The cache entry is removed after closing so a later add does not try to close
                // the same screen again.
                if (qrScanViewModel != null)
                {
                    await NavigationService.Close(qrScanViewModel);
                    MvxNavigationCache.Remove("QRScanViewModel");
                }
                else
                {
                    await promptService.ShowAlertDialogAsync(new AlertConfig
                    {
                        Title = Lang.Success,
                        Message = Lang.AccountAddedInfo
                    });
                }
            }
            else
            {
                await promptService.ShowAlertDialogAsync(response.FailResult);
            }
        }
        else
        {
            await promptService.ShowAlertDialogAsync(Lang.CheckEnteredInformation, Lang.Error, Lang.Ok);
        }
    }

    public class AddAccountParameter : DefaultViewModelParameter
    {
        public AccountModel AccountModel { get; set; }
    }
}
