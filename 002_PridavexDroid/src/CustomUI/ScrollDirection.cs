/*
 * Names a scroll direction: Up, Down, or None for neither.
 */
namespace Pridavex.Droid.CustomUI
{
    public enum ScrollDirection {
        None,
        Up,
        Down
    }
}
