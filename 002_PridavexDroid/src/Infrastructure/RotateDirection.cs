/*
 * Rotation directions whose underlying values are the signed angles -90 and 90.
 */
namespace Pridavex.Droid.Infrastructure
{
    public enum RotateDirection {
        Left = -90,
        Right = 90
    }
}
