using Pridavex.Core.Resources;

namespace Pridavex.Core.Services.PromptService.Configs
{
    /// <summary>
    /// An alert with a single button; the button text defaults to OK.
    /// </summary>
    public class AlertConfig : IDialogConfig
    {
        public AlertConfig()
        {
        }

        public AlertConfig(string title = null, string message = null)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = Lang.Ok;

        /// <summary>
        /// Runs when the button is pressed.
        /// </summary>
        public Action OnAction { get; set; }
    }
}
