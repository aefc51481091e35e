using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.Views;
using Pridavex.Views;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
namespace Pridavex.Droid;

/// <summary>
/// Custom Mvx presenter to avoid Mvx from doing certain things and launching a more smooth experience to the user
/// </summary>
public class MvxAppCompatPresenterX(IEnumerable<Assembly> androidViewAssemblies)
    : MvxAndroidViewPresenter(androidViewAssemblies)
{
    /// <summary>
    /// Avoid the creation of a new LoginMainView instance when the user logs-out.
    /// Reuse the instance and setting the view model again
    /// </summary>
    public override Task<bool> Show(MvxViewModelRequest request)
    {
        // CurrentActivity may be null or not an MvxActivity; in that case the normal presentation
        // path runs.
        var activity = CurrentActivity as MvvmCross.Platforms.Android.Views.MvxActivity;

        if (activity != null)
        {
            // Reuse only when the top activity already shows this exact view model type; otherwise
            // a new activity is created.
            if (activity.ViewModel?.GetType() == request.ViewModelType)
            {
                // Without an instance request this sets ViewModel to null, so callers reusing the
                // screen must pass the instance.
                activity.ViewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance;

                // Let know LoginAccountViewModel that the login page is displayed
                LoginAccountViewModel.ViewAppearedTaskCompletionSource?.TrySetResult(true);

                // Reports success without navigating, so no new activity is created and no
                // transition runs.
                return Task.FromResult<bool>(true);
            }
        }

        return base.Show(request);
    }

    /// <summary>
    /// Adds a new attribute to support cache of fragments
    /// </summary>
    public override void RegisterAttributeTypes()
    {
        // Base registration must run first, because the fragment attribute's action is read from
        // the dictionary it fills.
        base.RegisterAttributeTypes();
        var action = this.AttributeTypesToActionsDictionary[typeof(MvxFragmentPresentationAttribute)];
        // The custom attribute shares the standard fragment action; Add throws if this runs twice
        // on the same presenter.
        this.AttributeTypesToActionsDictionary.Add(typeof(MvxFragmentPresentationAttributeX), action);
    }
}
