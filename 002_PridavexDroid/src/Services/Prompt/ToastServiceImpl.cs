/*
 * Shows short messages on the current top activity, either as an Android Toast or as a Material
 * Snackbar, depending on config.ToastStyle. All view work is posted to the UI thread through
 * SafeRunOnUiThread. A snackbar comes back as a disposable that can dismiss it early; a toast
 * returns null. The snackbar's text is built as a spanned string so that an optional colour can
 * cover the message. Notification style throws NotImplementedException.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Droid.Infrastructure.Extensions;
using Google.Android.Material.Snackbar;

namespace Pridavex.Droid.Services.Prompt
{
    public class ToastServiceImpl : IToastService
    {
        /// <summary>
        /// Read on each Show, so every message appears on whatever activity is on top at that
        /// moment.
        /// </summary>
        private readonly Func<Activity> topActivityFunc;

        public ToastServiceImpl(Func<Activity> getTopActivity)
        {
            topActivityFunc = getTopActivity;
        }

        public IDisposable Show(ToastConfig config)
        {
            var activity = topActivityFunc();

            switch (config.ToastStyle)
            {
                case ToastConfig.Style.Default: return ShowToast(activity, config);
                case ToastConfig.Style.Snackbar: return ShowSnackbar(activity, config);
                case ToastConfig.Style.Notification: throw new NotImplementedException($"{config.ToastStyle} is not implemented");
                // Any value outside the three known styles throws here.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual IDisposable ShowToast(Activity activity, ToastConfig config)
        {
            // A toast has only two lengths, so the duration is rounded to one of them. For
            // example, 500 ms gives Short and 2 seconds gives Long.
            var length = config.Duration <= TimeSpan.FromMilliseconds(500)
                       ? ToastLength.Short
                       : ToastLength.Long;

            activity.SafeRunOnUiThread(() =>
                                        {
                                            var toast = Toast.MakeText(activity, config.Message, length);
                                            toast.Show();
                                        });

            // A toast can't be dismissed through this service, so no disposable is returned.
            return null;
        }

        protected virtual IDisposable ShowSnackbar(Activity activity, ToastConfig config)
        {
            // Assigned inside the UI-thread block, and read later by both the action button
            // handler and the disposable.
            Snackbar snackbar = null;

            activity.SafeRunOnUiThread(() =>
                                        {
                                            // The activity's content view serves as the anchor for
                                            // the snackbar.
                                            var view = activity.Window.DecorView.RootView.FindViewById(Android.Resource.Id.Content);

                                            var text = GetSnackbarText(config);

                                            // The config duration becomes milliseconds, so 3
                                            // seconds gives 3000.
                                            snackbar = Snackbar.Make(view, text, (int)config.Duration.TotalMilliseconds);

                                            if (config.BackgroundColor != null)
                                            {
                                                snackbar.View.SetBackgroundColor(config.BackgroundColor.ToAndroidColor());
                                            }

                                            if (config.Button != null)
                                            {
                                                snackbar.SetAction(config.Button.Text, _ =>
                                                                                       {
                                                                                           config.Button?.Action?.Invoke();
                                                                                           // A tap runs the button's action first and then
                                                                                           // closes the snackbar explicitly.
                                                                                           snackbar.Dismiss();
                                                                                       });

                                                // The pattern unwraps the nullable colour, so the
                                                // action text colour changes only when one is set.
                                                if (config.Button.TextColor is { } buttonTextCollor)
                                                    snackbar.SetActionTextColor((int)buttonTextCollor.ToAndroidColor());
                                            }

                                            snackbar.Show();
                                        });

            // Disposing dismisses whichever snackbar the UI block has created and then clears the
            // variable, so a second dispose does nothing.
            return new DisposableAction(() => 
            {
                snackbar?.Dismiss();
                snackbar = null;
            });
        }

        protected virtual ISpanned GetSnackbarText(ToastConfig cfg)
        {
            var text = new SpannableStringBuilder();

            var strText = cfg.Message;
            text.Append(strText);

            if (cfg.MessageTextColor != null)
            {
                // The colour span covers characters 0 to the message length. Because the span is
                // exclusive at both ends, text inserted at either end would not take the colour.
                text.SetSpan(new ForegroundColorSpan(cfg.MessageTextColor.ToAndroidColor()), 0, text.Length(), SpanTypes.ExclusiveExclusive);
            }

            return text;
        }
    }
}
