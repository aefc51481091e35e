using Pridavex.Core.Enums;
using Pridavex.Core.Infrastructure.Extensions;
using Pridavex.Core.Services.Interfaces;
using MvvmCross.ViewModels;

namespace Pridavex.Core.ViewModels
{
    /// <summary>
    /// Holds the user name, secret key and service name typed in for one account, plus a validity
    /// flag for each field. Each validity flag is set by asking the token validation service.
    /// Editing any field calls ResetErrorState, which clears only the user-name and key errors.
    /// Maximum field lengths come from the service for the account type fixed at construction.
    /// </summary>
    public class AccountEditFieldsViewModel : MvxNotifyPropertyChanged
    {
        #region Fields

        private readonly ITokenValidationService tokenValidationService;
        private readonly AccountType           accountType;

        private           string userName;
        private           string secretKey;
        private           string serviceName;
        /// <summary>
        /// Starts false, unlike the other two flags, and only ValidateServiceName changes it.
        /// </summary>
        private           bool   isValidServiceName;
        private bool           isValidUserName = true;
        private bool           isValidKey      = true;

        #endregion


        #region Properties

        public string ServiceName
        {
            get => serviceName;
            set
            {
                SetProperty(ref serviceName, value);
                ResetErrorState();
            }
        }


        public string UserName
        {
            get => userName;
            set
            {
                SetProperty(ref userName, value);
                ResetErrorState();
            }
        }


        public string SecretKey
        {
            // Passes the stored text through RemoveSpaces, so validation sees that form rather
            // than the raw input; a null key stays null.
            get => secretKey?.RemoveSpaces();
            set
            {
                SetProperty(ref secretKey, value);
                ResetErrorState();
            }
        }


        public bool IsValidUserName
        {
            get => isValidUserName;
            set
            {
                // Raises a change even when the value is the same.
                isValidUserName = value;
                RaisePropertyChanged();
            }
        }


        public bool IsValidKey
        {
            get => isValidKey;
            set
            {
                isValidKey = value;
                RaisePropertyChanged();
            }
        }


        public bool IsValidServiceName
        {
            get => isValidServiceName;
            set
            {
                isValidServiceName = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Each read calls the service again; Item1 is the user-name limit and Item2 the secret-key
        /// limit for this account type.
        /// </summary>
        public int UserNameMaxLength => tokenValidationService.GetEditFieldsLengthInfo(accountType).Item1;

        public int SecretKeyMaxLength => tokenValidationService.GetEditFieldsLengthInfo(accountType).Item2;

        #endregion

        #region Constructor

        public AccountEditFieldsViewModel(ITokenValidationService _tokenValidationService, AccountType _accountType)
        {
            tokenValidationService = _tokenValidationService;
            accountType            = _accountType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Leaves IsValidServiceName unchanged, so a service-name error stays until
        /// ValidateServiceName runs again.
        /// </summary>
        private void ResetErrorState()
        {
            IsValidKey      = true;
            IsValidUserName = true;
        }


        public bool ValidateUserName()
        {
            // The assignment goes through the property setter, which raises the change, and the
            // same value is returned to the caller.
            return IsValidUserName = tokenValidationService.IsValidUserName(UserName);
        }


        public bool ValidateSecretKey()
        {
            // Checks the space-stripped key against the rules for this account type.
            return IsValidKey = tokenValidationService.IsValidSecretKey(SecretKey, accountType);
        }


        public bool ValidateServiceName()
        {
            return IsValidServiceName = tokenValidationService.IsValidServiceName(ServiceName);
        }

        #endregion
    }
}
