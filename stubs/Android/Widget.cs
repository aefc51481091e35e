// Stand-in for Android.Widget: layouts, text and image views, buttons, progress bar, array adapter and toasts.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class TextView : View
    {
        private string text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Setting a different text raises AfterTextChanged.
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                // A null text becomes empty. Setting the same text again raises no
                // AfterTextChanged, whereas Android calls its text watchers on every setText. The
                // event args carry no Editable.
                value ??= "";
                if (value == text)
                    return;
                text = value;
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(null));
            }
        }

        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public ImeAction ImeOptions { get; set; }
        public int CompoundDrawablePadding { get; set; }
        public float TextSize { get; private set; }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetTextColor(Color color) { }

        public void SetHintTextColor(Color color) { }

        /// <summary>
        /// Units other than dip and sp keep the raw size here, so pt, in and mm are not converted
        /// as Android converts them.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
            => TextSize = unit switch { ComplexUnitType.Dip => size * Phone.Density, ComplexUnitType.Sp => size * Phone.ScaledDensity, _ => size };

        public void SetSingleLine(bool singleLine) { }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Setting Checked raises no CheckedChange here, unlike Android.
        /// </summary>
        public bool Checked { get; set; }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedRadioButtonId { get; private set; } = NoId;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// This only records the id: no button gets checked and no CheckedChange is raised, unlike
        /// Android.
        /// </summary>
        public void Check(int id) => CheckedRadioButtonId = id;

        public class CheckedChangeEventArgs : EventArgs
        {
            public int CheckedId { get; }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }

        /// <summary>
        /// The URL Glide was asked to load into this view.
        /// </summary>
        public string LoadedUrl { get; internal set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Context?.Resources, bm);

        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : new Drawable { ResourceId = resId };
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Progress is not clamped to 0..Max here, unlike Android.
        /// </summary>
        public int Progress { get; set; }

        public int Max { get; set; } = 100;
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
        }
    }

    public class RatingBar : ProgressBar
    {
        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public float Rating { get; set; }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public class RatingBarChangeEventArgs : EventArgs
        {
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>
    /// One row per object: the row layout is inflated and the text view given by id shows the object's ToString.
    /// </summary>
    public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
    {
        private readonly int resource;
        private readonly int textViewResourceId;
        private readonly IList<T> objects;

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            Context = context;
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            this.objects = objects;
        }

        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }

        public virtual int Count => objects?.Count ?? 0;

        public virtual T GetItem(int position) => objects[position];

        public virtual View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            var textView = textViewResourceId == 0 ? (TextView)view : view.FindViewById<TextView>(textViewResourceId);
            textView.Text = GetItem(position)?.ToString();
            return view;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// A shown toast stays in Phone.Toasts.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
        }

        public Context Context { get; }
        public string Text { get; }

        /// <summary>
        /// The duration is ignored. Android hides a toast after it; this one is never removed.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new(context, text, duration);

        public void Show()
        {
            Phone.AddWindow(this);
        }

        public override string ToString() => Text;
    }
}
