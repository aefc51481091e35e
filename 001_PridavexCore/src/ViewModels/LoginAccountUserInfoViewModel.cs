/*
 * Plain title, hint and icon path; setting them raises no change notifications.
 */
using MvvmCross.ViewModels;

namespace Pridavex.Core.ViewModels
{
    public class LoginAccountUserInfoViewModel : MvxNotifyPropertyChanged
    {
        #region Properties

        public string Title { get; set; }


        public string Hint { get; set; }


        public string IconPath { get; set; }

        #endregion
    }
}
