namespace Pridavex.Core.Services.PromptService.Configs
{
    /// <summary>
    /// One choice of an action sheet; the sheet hands back this same instance when it is chosen.
    /// </summary>
    public class ActionSheetOption
    {
        public ActionSheetOption(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        /// <summary>
        /// Name of the SVG icon shown beside the text, or null for none.
        /// </summary>
        public string ItemIcon { get; set; }
    }
}
