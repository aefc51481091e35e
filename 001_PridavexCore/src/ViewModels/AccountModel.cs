/*
 * Describes one stored account as read-only identity fields plus a settable CodeInfo. Each
 * constructor that takes an account type looks up that type's default image name. The
 * parameterless constructor leaves every property at its default value.
 */
using System;
using Pridavex.Core.Enums;
using Pridavex.Core.ViewModels.TokenGeneration;

namespace Pridavex.Core.ViewModels
{
    [Serializable]
    public class AccountModel
    {
        public string TokenId { get; }

        public AccountType AccountType { get; }

        public string UserName { get; }

        public string ServiceName { get; }

        public string ImageName { get; }

        
        /// <summary>
        /// The only property that can change after construction.
        /// </summary>
        public CodeInfo CodeInfo { get; set; }


        #region Constructor

        public AccountModel()
        {
        }

        public AccountModel(AccountType _accountType)
        {
            AccountType = _accountType;
            ImageName   = _accountType.GetDefaultAccountInfo().ImageName;
        }


        public AccountModel(string _id, AccountType _accountType, string _userName, string _serviceName)
        {
            AccountType = _accountType;
            UserName    = _userName;
            ServiceName = _serviceName;
            ImageName   = _accountType.GetDefaultAccountInfo().ImageName;
            TokenId     = _id;
        }
        #endregion
    }
}
