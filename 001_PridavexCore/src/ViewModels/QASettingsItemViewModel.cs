/*
 * Holds the title and command for one QA settings entry.
 */
using System.Windows.Input;

namespace Pridavex.Core.ViewModels
{
    public class QASettingsItemViewModel
	{
		public string Title { get; set; }

        public ICommand Command { get; set; }

    }
}
