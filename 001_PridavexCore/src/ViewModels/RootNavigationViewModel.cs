/*
 * A titled root screen whose single command is created on first read and opens the QA settings
 * screen without a parameter.
 */
using System.Windows.Input;
using MvvmCross.Commands;

namespace Pridavex.Core.ViewModels;

public class RootNavigationViewModel : BaseViewModel
{
    private ICommand goToSettingsCommand;

    public RootNavigationViewModel()
    {
        DisplayTitle = "Root Navigation";
    }

    public ICommand GoToSettingsCommand => goToSettingsCommand ??= new MvxCommand(() => NavigationService.Navigate<QASettingsViewModel>());
}
