/*
 * Lets a fragment answer a back press asynchronously with a bool result.
 */
using System.Threading.Tasks;

namespace Pridavex.Droid.Views {
	public interface IBaseFragment {
		Task<bool> OnBackPressed();
	}
}
