// Stand-in for MvvmCross's navigation: builds the view model through the IoC, runs Prepare and
// Initialize, then hands it to the view presenter the platform registered.
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            return Show(viewModel, presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            viewModel.Prepare(param);
            return Show(viewModel, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// Returns false when no presenter is registered, as nothing can show the view model then.
        /// </summary>
        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            return Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter)
                ? presenter.Close(viewModel)
                : Task.FromResult(false);
        }

        private static async Task<bool> Show(IMvxViewModel viewModel, IMvxBundle presentationBundle, CancellationToken cancellationToken)
        {
            await viewModel.Initialize().ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested || !Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter))
                return false;

            var request = new MvxViewModelInstanceRequest(viewModel) { PresentationValues = presentationBundle };
            return await presenter.Show(request).ConfigureAwait(false);
        }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>
    /// Shows the view of a requested view model and closes the view of a view model.
    /// </summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}
