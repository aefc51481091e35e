namespace Pridavex.Core.Services.PromptService.Configs
{
    /// <summary>
    /// A yes/no dialog; OnAction receives true for the OK button and false for the cancel button.
    /// </summary>
    public class ConfirmConfig : IDialogConfig
    {
        public ConfirmConfig()
        {
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; }

        public string CancelText { get; set; }

        /// <summary>
        /// Receives the shown dialog, so the caller can close it from elsewhere.
        /// </summary>
        public Action<IDisposable> BackgroundExecutor { get; set; }

        public Action<bool> OnAction { get; set; }

        public ConfirmConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ConfirmConfig SetOkText(string okText)
        {
            OkText = okText;
            return this;
        }

        public ConfirmConfig SetCancelText(string cancelText)
        {
            CancelText = cancelText;
            return this;
        }
    }
}
