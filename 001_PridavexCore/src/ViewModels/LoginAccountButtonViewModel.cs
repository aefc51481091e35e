/*
 * Holds the hint, image path and tap command for one login-account button. These auto-properties
 * raise no change notifications when set.
 */
using System.Windows.Input;
using MvvmCross.ViewModels;

namespace Pridavex.Core.ViewModels
{
    public class LoginAccountButtonViewModel : MvxNotifyPropertyChanged
    {
        #region Properties

        public string HintText { get; set; }

        public string ButtonImagePath { get; set; }

        public ICommand TapCommand { get; set; }

        #endregion


        #region Constructor

        public LoginAccountButtonViewModel()
        {
        }

        #endregion
    }
}
