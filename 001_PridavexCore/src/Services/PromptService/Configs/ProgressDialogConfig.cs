/*
 * Describes a loading dialog through settable properties or chainable setters that each return the
 * same instance, so calls can be strung together in any order.
 */
namespace Pridavex.Core.Services.PromptService.Configs
{
    /// <summary>
    /// A loading dialog; it shows a cancel button running OnCancel when CancelText is not empty.
    /// </summary>
    public class ProgressDialogConfig
    {
        public ProgressDialogConfig()
        {
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public string CancelText { get; set; }

        public Action OnCancel { get; set; }

        public ProgressDialogConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ProgressDialogConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        /// <summary>
        /// Sets the button text and its handler in one call, so the two are kept as a pair.
        /// </summary>
        public ProgressDialogConfig SetCancel(string cancelText, Action onCancel)
        {
            CancelText = cancelText;
            OnCancel = onCancel;
            return this;
        }
    }
}
