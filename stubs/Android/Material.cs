// Stand-in for Google Material components: floating action button, snackbars, bottom sheet dialog fragment, text input field.
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void Show() => Visibility = ViewStates.Visible;

        public void Hide() => Visibility = ViewStates.Gone;
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>
    /// A message bar over a view. Its View holds the message TextView and, with an action, a Button whose
    /// click runs the action and dismisses the bar.
    /// </summary>
    public class Snackbar : Java.Lang.Object
    {
        private readonly LinearLayout layout;
        private Button actionButton;

        private Snackbar(View anchor, string text, int duration)
        {
            Text = text;
            Duration = duration;
            layout = new LinearLayout(anchor.Context) { IsWindowRoot = true };
            layout.AddView(new TextView(anchor.Context) { Text = text });
        }

        public string Text { get; }
        public int Duration { get; }
        public View View => layout;
        public DateTime? ShownAt { get; private set; }
        public bool IsDismissed { get; private set; }

        /// <summary>
        /// Shown and not dismissed, and its duration (in ms) not yet over.
        /// </summary>
        public bool IsShown => ShownAt != null && !IsDismissed && DateTime.UtcNow < ShownAt.Value.AddMilliseconds(Duration);

        /// <summary>
        /// Duration is taken as milliseconds by IsShown. Material's LENGTH_ constants are zero or
        /// negative, so with them the bar counts as not shown at once.
        /// </summary>
        public static Snackbar Make(View view, Java.Lang.ICharSequence text, int duration) => new(view, text?.ToString(), duration);

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            if (actionButton == null)
            {
                actionButton = new Button(layout.Context);
                layout.AddView(actionButton);
            }
            actionButton.Text = text;
            // Each call adds one more click handler, so earlier actions still run. Material
            // replaces the listener, and hides the button when the text is empty or the handler
            // null.
            actionButton.Click += (s, e) =>
            {
                clickHandler?.Invoke(actionButton);
                Dismiss();
            };
            return this;
        }

        public Snackbar SetActionTextColor(int color)
        {
            actionButton?.SetTextColor(new global::Android.Graphics.Color(color));
            return this;
        }

        public void Show() => Phone.RunOrPost(() =>
        {
            ShownAt = DateTime.UtcNow;
            Phone.AddWindow(this);
        });

        public void Dismiss() => Phone.RunOrPost(() =>
        {
            IsDismissed = true;
            Phone.RemoveWindow(this);
        });
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialog : AppCompatDialog
    {
        public BottomSheetDialog(Context context) : base(context) { }
    }

    public class BottomSheetDialogFragment : AppCompatDialogFragment
    {
        public BottomSheetDialogFragment() { }

        public override Dialog OnCreateDialog(global::Android.OS.Bundle savedInstanceState) => new BottomSheetDialog(Context);
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputEditText : AppCompatEditText
    {
        public TextInputEditText(Context context) : base(context) { }
        protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
