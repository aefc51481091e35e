/*
 * Contract for types that expose an Android View as their Frame.
 */
using Android.Views;

namespace Pridavex.Droid.CustomUI {
    public interface IFrame {
        View Frame { get; }
    }
}
