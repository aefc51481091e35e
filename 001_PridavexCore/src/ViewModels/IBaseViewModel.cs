namespace Pridavex.Core.ViewModels
{
    using System.Threading.Tasks;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Base view model.
    /// </summary>
    public interface IBaseViewModel : IMvxViewModel
    {
        /// <summary>
        /// Displays the title.
        /// </summary>
        string DisplayTitle { get; }

        /// <summary>
        /// Raises the back pressed event.
        /// </summary>
        Task<bool> OnBackPressed();

        /// <summary>
        /// Gets a value indicating whether [show blocking loader].
        /// </summary>
        bool ShowBlockingLoader { get; }

        /// <summary>
        /// Gets the loading message.
        /// </summary>
        string LoadingMessage { get; }
    }
}
