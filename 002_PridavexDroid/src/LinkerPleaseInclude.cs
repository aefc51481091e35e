/*
 * Each Include overload subscribes to an event of one widget, activity or binding interface, or
 * reads and writes one of its properties, so that members that bindings reach only by name are
 * referenced directly in compiled code. Most bodies read a member and write it back, as in Text =
 * Text ?? "", which leaves a non-null value unchanged while still referencing both the getter and
 * the setter. The overloads share no state and need no call order.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using CompoundButton = Android.Widget.CompoundButton;
using RadioGroup = Android.Widget.RadioGroup;
using System.Windows.Input;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Activity = Android.App.Activity;
using Pridavex.Droid.CustomUI;

namespace Pridavex.Droid
{
    /// <summary>
    /// Prevents Mvx from being linked out when building with Xamarin Android Linker -> LinkSdkOnly
    /// </summary>
    public class LinkerPleaseInclude
    {
        /// <summary>
        /// Setting Text to itself when it is non-null keeps the visible text as it was while
        /// referencing the Click event and both Text accessors.
        /// </summary>
        public void Include(Button button)
        {
            button.Click += (s, e) => button.Text = button.Text ?? "";
        }

        public void Include(AppCompatImageButton button)
        {
            button.Click += (s, e) => button.Clickable = true;
        }

        public void Include(ImageButtonX button)
        {
            button.Click += (s, e) => button.Clickable = true;
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => checkBox.Checked = !checkBox.Checked;
        }

        public void Include(Switch @switch)
        {
            @switch.CheckedChange += (sender, args) => @switch.Checked = !@switch.Checked;
        }

        /// <summary>
        /// View gets two subscriptions because both Click and LongClick are bound on plain views,
        /// and each one also touches ContentDescription.
        /// </summary>
        public void Include(View view)
        {
            view.Click += (s, e) => view.ContentDescription = view.ContentDescription ?? "";
            view.LongClick += (s, e) => view.ContentDescription = view.ContentDescription ?? "";
        }

        /// <summary>
        /// Hint is assigned directly rather than inside a handler, so its getter and setter are
        /// referenced as soon as the method runs.
        /// </summary>
        public void Include(TextView text)
        {
            text.AfterTextChanged += (sender, args) => text.Text = text.Text ?? "";
            text.Hint = (text.Hint ?? "");
        }

        public void Include(CheckedTextView text)
        {
            text.AfterTextChanged += (sender, args) => text.Text = text.Text ?? "";
            text.Hint = (text.Hint ?? "");
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => cb.Checked = !cb.Checked;
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) => sb.Progress += 1;
        }

        public void Include(RadioGroup radioGroup)
        {
            radioGroup.CheckedChange += (sender, args) => radioGroup.Check(args.CheckedId);
        }

        public void Include(RadioButton radioButton)
        {
            radioButton.CheckedChange += (sender, args) => radioButton.Checked = args.IsChecked;
        }

        public void Include(RatingBar ratingBar)
        {
            ratingBar.RatingBarChange += (sender, args) => ratingBar.Rating = 0 + ratingBar.Rating;
        }

        public void Include(Activity act)
        {
            act.Title = act.Title ?? "";
        }

        public void Include(INotifyCollectionChanged changed)
        {
            // The interpolated string reads every property of the collection-change arguments in
            // one expression, and its result is discarded.
            changed.CollectionChanged += (s, e) => $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}".ToString();
        }

        public void Include(ICommand command)
        {
            // The handler references CanExecuteChanged, CanExecute and Execute together, passing
            // null as the parameter to both calls.
            command.CanExecuteChanged += (s, e) =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) => { var test = e.PropertyName; };
        }

        /// <summary>
        /// Overwriting the parameter and assigning a sequence of colours references the
        /// Console.ForegroundColor getter, its setter and each named colour value.
        /// </summary>
        public void Include(ConsoleColor color)
        {
            color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.ForegroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.ForegroundColor = ConsoleColor.DarkGray;
        }
    }
}
