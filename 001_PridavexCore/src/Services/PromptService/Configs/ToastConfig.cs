using Pridavex.Core.Resources.Styles;

namespace Pridavex.Core.Services.PromptService.Configs
{
    /// <summary>
    /// A short message shown over the screen; a null colour keeps the platform's own.
    /// </summary>
    public class ToastConfig
    {
        public enum Style
        {
            Default,
            Snackbar,
            Notification
        }

        /// <summary>
        /// The optional action button of a snackbar.
        /// </summary>
        public class ToastButton
        {
            public string Text { get; set; }

            public Action Action { get; set; }

            public XColor TextColor { get; set; }
        }

        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);

        public Style ToastStyle { get; set; } = Style.Default;

        public XColor BackgroundColor { get; set; }

        public XColor MessageTextColor { get; set; }

        public ToastButton Button { get; set; }
    }
}
