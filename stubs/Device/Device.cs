// Stand-in for the phone: sets up the Android stand-in, starts the app as a phone does and carries out a person's actions.
using System.Globalization;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using ZXing.Mobile;

namespace Pridavex.Device
{
    /// <summary>
    /// One command a line: screen, tap, type, back, menu, refresh, swipe, drag, scan, push,
    /// notification, background, foreground, wait, quit. A command that names nothing on screen says
    /// so and changes nothing.
    /// </summary>
    public class Device
    {
        private int toastsSeen;
        private RecyclerView swipedList;
        private RecyclerView.ViewHolder swipedRow;

        /// <summary>
        /// The phone's data folder holds the app's files, preferences and secure storage.
        /// </summary>
        public Device(string dataFolder, string firebaseToken, double latitude, double longitude)
        {
            Directory.CreateDirectory(dataFolder);
            // Points XDG_DATA_HOME into the data folder, so on a Unix host .NET puts
            // LocalApplicationData under this phone's folder instead of the user's home.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dataFolder, "share"));
            Phone.DataFolder = dataFolder;
            Phone.FirebaseToken = firebaseToken;
            Phone.Location = new Android.Locations.Location("fused") { Latitude = latitude, Longitude = longitude };
        }

        /// <summary>
        /// Creates the [Application] class, calls OnCreate and launches the MainLauncher activity.
        /// </summary>
        public void Start()
        {
            Phone.Start(typeof(Pridavex.Droid.MainApplication).Assembly);
            Phone.WaitUntilIdle();
        }

        /// <summary>
        /// Carries out one command and returns what the phone answers.
        /// </summary>
        public string Execute(string line)
        {
            var parts = (line ?? string.Empty).Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return string.Empty;

            var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            var errors = Phone.Errors.Count;
            var answer = parts[0].ToLowerInvariant() switch
            {
                "screen" => Screen(),
                "tap" => Tap(argument),
                "type" => TypeText(argument),
                "back" => Do(Phone.PressBack),
                "menu" => Menu(argument),
                "refresh" => Refresh(),
                "swipe" => Swipe(argument),
                "drag" => Drag(argument),
                "scan" => ZXingSurfaceView.SeeCode(argument) ? Settled("scanned") : "nothing is scanning",
                "push" => Push(argument),
                "notification" => Notification(argument),
                "background" => Do(Phone.MoveToBackground),
                "foreground" => Do(Phone.MoveToForeground),
                "wait" => Wait(argument),
                _ => $"unknown command: {parts[0]}"
            };

            foreach (var error in Phone.Errors.Skip(errors))
                answer += $"{Environment.NewLine}app error: {error.GetType().Name}: {error.Message}";
            return answer;
        }

        #region Commands

        private string Screen()
        {
            var text = new StringBuilder();
            Phone.RunOnMainThread(() =>
            {
                var activity = Phone.TopActivity;
                text.AppendLine(activity == null
                    ? "no activity"
                    : $"{activity.GetType().Name}{(Phone.IsInForeground ? string.Empty : " (in the background)")}");
                if (activity != null)
                    Describe(activity.Window.DecorView, 1, text);

                var menu = Phone.OptionsMenu;
                var items = Enumerable.Range(0, menu?.Size() ?? 0).Select(i => menu.GetItem(i)).Where(i => i.IsVisible).ToList();
                if (items.Count > 0)
                    text.AppendLine($"  menu{string.Concat(items.Select(i => $" \"{i.Title}\""))}");

                foreach (var dialog in Phone.Dialogs)
                {
                    text.AppendLine($"dialog{(string.IsNullOrEmpty(dialog.Title) ? string.Empty : $" \"{dialog.Title}\"")}");
                    Describe(dialog.Window.DecorView, 1, text);
                }
            });

            var toasts = Phone.Toasts;
            foreach (var toast in toasts.Skip(toastsSeen))
                text.AppendLine($"toast \"{toast.Text}\"");
            toastsSeen = toasts.Count;

            foreach (var snackbar in Phone.Snackbars)
            {
                text.AppendLine("snackbar");
                Phone.RunOnMainThread(() => Describe(snackbar.View, 1, text));
            }

            var notifications = Phone.Notifications;
            for (var i = 0; i < notifications.Count; i++)
            {
                var n = notifications[i];
                var actions = string.Concat(n.Actions.Select(a => $" [{a.Title}]"));
                text.AppendLine($"notification {i + 1} \"{n.ContentTitle}\" \"{n.ContentText}\"{actions}");
            }

            if (!string.IsNullOrEmpty(Phone.ClipboardText))
                text.AppendLine($"clipboard \"{Phone.ClipboardText}\"");

            return text.ToString().TrimEnd();
        }

        private string Tap(string target)
        {
            if (string.IsNullOrEmpty(target))
                return "tap what?";

            var swipeButton = SwipeButton(target);
            if (swipeButton != null)
            {
                var (list, x, y) = swipeButton.Value;
                return Do(() => Phone.Tap(list, x, y));
            }

            var view = Find(target, v => true);
            if (view != null)
                return Do(() => Phone.Tap(LabelledControl(view)));

            var item = MenuItem(target);
            return item != null ? Do(() => Phone.SelectMenuItem(item)) : $"nothing shows {target}";
        }

        private string TypeText(string argument)
        {
            var parts = argument.Split(' ', 2);
            var view = Find(parts[0], v => v is EditText) as TextView;
            return view == null
                ? $"no field {parts[0]}"
                : Do(() => Phone.Type(view, parts.Length > 1 ? parts[1] : string.Empty));
        }

        private string Menu(string title)
        {
            var item = MenuItem(title);
            return item == null ? $"no menu item {title}" : Do(() => Phone.SelectMenuItem(item));
        }

        private string Refresh()
        {
            var layout = Find(null, v => v is SwipeRefreshLayout) as SwipeRefreshLayout;
            return layout == null ? "nothing to refresh" : Do(() => Phone.Refresh(layout));
        }

        private string Swipe(string argument)
        {
            var list = Find(null, v => v is RecyclerView) as RecyclerView;
            if (list == null || !int.TryParse(argument, out var row) || row < 1 || row > RowCount(list))
                return $"no row {argument}";

            if (!Phone.Swipe(list, row - 1))
                return "the row does not swipe";

            swipedList = list;
            swipedRow = Phone.RunOnMainThread(() => list.FindViewHolderForAdapterPosition(row - 1));
            return Settled("swiped");
        }

        private string Drag(string argument)
        {
            var list = Find(null, v => v is RecyclerView) as RecyclerView;
            var rows = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (list == null || rows.Length != 2 || !int.TryParse(rows[0], out var from) || !int.TryParse(rows[1], out var to)
                || from < 1 || to < 1 || from > RowCount(list) || to > RowCount(list))
                return $"no rows {argument}";

            var end = Phone.Drag(list, from - 1, to - 1);
            return end < 0 ? "the row does not drag" : Settled($"dropped at row {end + 1}");
        }

        private string Push(string argument)
        {
            var json = argument;
            string message = null;
            var end = JsonEnd(argument);
            if (end > 0 && end < argument.Length)
            {
                json = argument[..end];
                message = argument[end..].Trim();
            }

            var data = new Dictionary<string, string> { ["content"] = json };
            if (!string.IsNullOrEmpty(message))
                data["message"] = message;

            Phone.DeliverPush(data);
            return Settled("delivered");
        }

        private string Notification(string argument)
        {
            var parts = argument.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var notifications = Phone.Notifications;
            if (parts.Length < 2 || !int.TryParse(parts[0], out var number) || number < 1 || number > notifications.Count)
                return $"no notification {parts.FirstOrDefault()}";

            var notification = notifications[number - 1];
            var open = parts[1].Equals("open", StringComparison.OrdinalIgnoreCase);
            if (!open && notification.Actions.All(a => !string.Equals(a.Title, parts[1], StringComparison.OrdinalIgnoreCase)))
                return $"the notification has no {parts[1]}";

            return Do(() => Phone.TapNotification(notification, open ? null : parts[1]));
        }

        private static string Wait(string argument)
        {
            if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                return "wait how long?";

            // Blocks in real time on the host clock, so anything the app times, such as an expiry,
            // passes only as fast as real seconds do.
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            return Settled("waited");
        }

        #endregion

        #region Helpers

        private static string Do(Action action)
        {
            action();
            return Settled("done");
        }

        private static string Settled(string answer)
        {
            Phone.WaitUntilIdle();
            return answer;
        }

        /// <summary>
        /// The first shown view, dialogs first, that has the id (#name) or shows the text and fits.
        /// </summary>
        private static View Find(string target, Func<View, bool> fits)
        {
            return Phone.RunOnMainThread(() =>
            {
                var roots = Phone.Dialogs.Select(d => d.Window.DecorView).Reverse().ToList();
                if (Phone.TopActivity != null)
                    roots.Add(Phone.TopActivity.Window.DecorView);

                return roots.Select(root => Walk(root).FirstOrDefault(v => v.IsShown && Matches(v, target) && fits(v)))
                    .FirstOrDefault(v => v != null);
            });
        }

        private static bool Matches(View view, string target)
        {
            if (target == null)
                return true;
            if (target.StartsWith('#'))
                return IdName(view) == target[1..];

            return view is TextView textView && string.Equals(textView.Text, target, StringComparison.OrdinalIgnoreCase)
                   || view is ViewGroup group && group.Parent is RecyclerView && Walk(group).OfType<TextView>()
                       .Any(t => t.IsShown && string.Equals(t.Text, target, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The resource name of the view's id; a text field without one is named field1, field2, ...
        /// in the order its window shows them.
        /// </summary>
        private static string IdName(View view)
        {
            var name = view.Id != View.NoId ? Phone.ResourceName(view.Id) : null;
            if (name != null || view is not EditText)
                return name;

            var root = view;
            while (root.Parent is View parent)
                root = parent;
            var fields = Walk(root).Where(v => v is EditText && v.IsShown && (v.Id == View.NoId || Phone.ResourceName(v.Id) == null)).ToList();
            return $"field{fields.IndexOf(view) + 1}";
        }

        private static IEnumerable<View> Walk(View view)
        {
            yield return view;
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Walk(group.GetChildAt(i)))
                        yield return child;
                }
            }
        }

        /// <summary>
        /// A label that takes no clicks names the one clickable control beside it, as a caption
        /// under an image button does.
        /// </summary>
        private static View LabelledControl(View view)
        {
            return Phone.RunOnMainThread(() =>
            {
                if (view.Clickable || view.Parent == null || view.Parent is RecyclerView)
                    return view;

                var controls = Enumerable.Range(0, view.Parent.ChildCount).Select(view.Parent.GetChildAt)
                    .Where(v => v != view && v.IsShown && v.Clickable).ToList();
                return controls.Count == 1 ? controls[0] : view;
            });
        }

        private static IMenuItem MenuItem(string title)
        {
            return Phone.RunOnMainThread(() =>
            {
                var menu = Phone.OptionsMenu;
                for (var i = 0; i < (menu?.Size() ?? 0); i++)
                {
                    var item = menu.GetItem(i);
                    if (item.IsVisible && string.Equals(item.Title, title, StringComparison.OrdinalIgnoreCase))
                        return item;
                }

                return null;
            });
        }

        /// <summary>
        /// A button drawn under the last swiped row, as a point on its list.
        /// </summary>
        private (RecyclerView, float, float)? SwipeButton(string text)
        {
            var region = swipedRow?.SwipeCanvas.FindRegionOf(text);
            return region == null ? null : (swipedList, region.CenterX(), region.CenterY());
        }

        private static int RowCount(RecyclerView list) => Phone.RunOnMainThread(() => list.GetAdapter()?.ItemCount ?? 0);

        private static void Describe(View view, int depth, StringBuilder text)
        {
            if (view == null || !view.IsShown)
                return;

            var id = IdName(view);
            var shown = view switch
            {
                EditText edit => $" [{edit.Text}]{(string.IsNullOrEmpty(edit.Hint) ? string.Empty : $" hint \"{edit.Hint}\"")}",
                TextView textView when !string.IsNullOrEmpty(textView.Text) => $" \"{textView.Text}\"",
                ProgressBar bar => $" {bar.Progress}/{bar.Max}",
                _ => string.Empty
            };
            var row = view.Parent is RecyclerView list ? $" row {list.IndexOfChild(view) + 1}" : string.Empty;
            if (id != null || shown.Length > 0 || row.Length > 0)
            {
                text.Append(' ', depth * 2).Append(view.GetType().Name);
                if (id != null)
                    text.Append(" #").Append(id);
                text.AppendLine(row + shown);
                depth++;
            }

            if (view.Parent is RecyclerView swiped && swiped.GetChildViewHolder(view) is { } holder)
            {
                var buttons = holder.SwipeCanvas.Operations.Where(o => o.Kind == "text").OrderBy(o => o.Bounds.Left).ToList();
                if (buttons.Count > 0)
                    text.Append(' ', depth * 2).AppendLine($"swiped open:{string.Concat(buttons.Select(b => $" [{b.Text}]"))}");
            }

            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                    Describe(group.GetChildAt(i), depth, text);
            }
        }

        private static int JsonEnd(string text)
        {
            var depth = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '{')
                    depth++;
                else if (text[i] == '}' && --depth == 0)
                    return i + 1;
            }

            return -1;
        }

        #endregion
    }
}
