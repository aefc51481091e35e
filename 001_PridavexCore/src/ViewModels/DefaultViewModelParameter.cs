/*
 * Declares an empty class with no members or state.
 */
namespace Pridavex.Core.ViewModels
{
    public class DefaultViewModelParameter
    {
        
    }
}
