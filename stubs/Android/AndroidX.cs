// Stand-in for AndroidX AppCompat and Core: support action bar, alert dialogs built of views, AppCompat widgets, notification builder, resources compat.
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatActivity() { }

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Toolbar toolbar) => Toolbar = toolbar;

        public Toolbar Toolbar { get; }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        /// <summary>
        /// This method and SetDisplayShowHomeEnabled do nothing in this stub; in AndroidX they show
        /// or hide the action bar's up arrow and home element.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }

        public void SetDisplayShowHomeEnabled(bool showHome) { }
    }

    public static class AppCompatDelegate
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AppCompatDialogFragment : DialogFragment
    {
        public AppCompatDialogFragment() { }

        public override Dialog OnCreateDialog(Bundle savedInstanceState) => new AppCompatDialog(Context);
    }

    /// <summary>
    /// Its content is made of views: title (android:id/title), message (android:id/message),
    /// one row per item and buttons android:id/button1 (positive), button2 (negative).
    /// Clicking an item or a button runs its listener and dismisses the dialog.
    /// </summary>
    public class AlertDialog : AppCompatDialog
    {
        private readonly List<(DialogButtonType Which, string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new();
        private string[] items;
        private IListAdapter adapter;
        private IDialogInterfaceOnClickListener itemListener;

        protected AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }

        private static int ButtonId(DialogButtonType which) => which switch
        {
            DialogButtonType.Positive => Android.Resource.Id.Button1,
            DialogButtonType.Negative => Android.Resource.Id.Button2,
            _ => Android.Resource.Id.Button3
        };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (Title != null)
                root.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = Title });
            if (Message != null)
                root.AddView(new TextView(Context) { Id = Android.Resource.Id.Message, Text = Message });
            if (items != null || adapter != null)
            {
                var list = new LinearLayout(Context) { Id = Android.Resource.Id.List, Orientation = Orientation.Vertical };
                root.AddView(list);
                var count = adapter?.Count ?? items.Length;
                for (int i = 0; i < count; i++)
                {
                    var row = adapter?.GetView(i, null, list) ?? new TextView(Context) { Id = Android.Resource.Id.Text1, Text = items[i] };
                    var which = i;
                    row.Click += (s, e) =>
                    {
                        itemListener?.OnClick(this, which);
                        Dismiss();
                    };
                    list.AddView(row);
                }
            }
            foreach (var (which, text, handler) in buttons.OrderBy(b => b.Which))
            {
                var button = new Button(Context) { Id = ButtonId(which), Text = text };
                button.Click += (s, e) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs((int)which));
                    Dismiss();
                };
                root.AddView(button);
            }
            SetContentView(root);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context) => dialog = new AlertDialog(context);

            public Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.SetCancelable(cancelable);
                return this;
            }

            public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener)
            {
                dialog.items = items;
                dialog.itemListener = listener;
                return this;
            }

            public Builder SetAdapter(IListAdapter adapter, IDialogInterfaceOnClickListener listener)
            {
                dialog.adapter = adapter;
                dialog.itemListener = listener;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Positive, text, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Negative, text, handler);

            /// <summary>
            /// Hands back the one dialog made in the constructor, so every Create gives the same
            /// instance and later builder calls still change it; AndroidX builds a new dialog on
            /// each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            private Builder AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.RemoveAll(b => b.Which == which);
                dialog.buttons.Add((which, text, handler));
                return this;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
    }

    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AppCompatTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
        protected AppCompatEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context) { }
        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatImageButton : ImageButton
    {
        public AppCompatImageButton(Context context) : base(context) { }
        protected AppCompatImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification;
            private readonly List<Action> actions = new();

            /// <summary>
            /// The channel id is dropped here; AndroidX stores it on the notification.
            /// </summary>
            public Builder(Context context, string channelId) => notification = new Notification();

            public Builder SetAutoCancel(bool autoCancel) => Set(() => notification.AutoCancel = autoCancel);
            /// <summary>
            /// SetSmallIcon, SetPriority, SetVisibility, SetSound and SetStyle ignore their
            /// argument here and only return the builder, unlike AndroidX, where each sets that
            /// part of the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetPriority(int pri) => this;
            public Builder SetContentText(string text) => Set(() => notification.ContentText = text);
            public Builder SetVisibility(int visibility) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetContentIntent(PendingIntent intent) => Set(() => notification.ContentIntent = intent);
            public Builder AddAction(Action action) => Set(() => actions.Add(action));

            public Notification Build()
            {
                // Build returns the same Notification object each time, with the action list as it
                // stands at that moment; AndroidX creates a new notification on each call.
                notification.Actions = actions.ToArray();
                return notification;
            }

            private Builder Set(System.Action change)
            {
                change();
                return this;
            }
        }

        public abstract class Style : Java.Lang.Object { }

        public class BigTextStyle : Style
        {
            /// <summary>
            /// The text is ignored here; in AndroidX it becomes the expanded body of the
            /// notification.
            /// </summary>
            public BigTextStyle BigText(string cs) => this;
        }

        /// <summary>
        /// A notification button: its title and the pending intent it fires.
        /// </summary>
        public class Action : Java.Lang.Object
        {
            /// <summary>
            /// The icon is ignored here; AndroidX keeps it on the action.
            /// </summary>
            public Action(int icon, Java.Lang.ICharSequence title, PendingIntent intent)
            {
                Title = title?.ToString();
                ActionIntent = intent;
            }

            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private static readonly NotificationManagerCompat Current = new();

        private NotificationManagerCompat() { }

        public static NotificationManagerCompat From(Context context) => Current;

        public void Cancel(int id) => NotificationManager.Current.Cancel(id);
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        public static int GetColor(global::Android.Content.Res.Resources res, int id, global::Android.Content.Res.Resources.Theme theme)
            => ResourceTable.Color(id);

        public static Drawable GetDrawable(global::Android.Content.Res.Resources res, int id, global::Android.Content.Res.Resources.Theme theme)
            => new() { ResourceId = id };
    }
}
