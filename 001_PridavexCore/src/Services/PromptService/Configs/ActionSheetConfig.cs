namespace Pridavex.Core.Services.PromptService.Configs
{
    /// <summary>
    /// A list of options to choose from, shown in the order they were added.
    /// </summary>
    public class ActionSheetConfig
    {
        public ActionSheetConfig()
        {
        }

        public string Title { get; set; }

        /// <summary>
        /// Name of an SVG icon for the sheet's items, or null for none.
        /// </summary>
        public string ItemIcon { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public ActionSheetOption Destructive { get; set; }

        /// <summary>
        /// The option handed back when the sheet is dismissed without a choice.
        /// </summary>
        public ActionSheetOption Cancel { get; set; }

        public void Add(ActionSheetOption option)
        {
            Options.Add(option);
        }

        public void SetCancel(ActionSheetOption option)
        {
            Cancel = option;
        }
    }
}
