/*
 * Puts the given text on the system clipboard as a plain-text clip labelled "code", replacing the
 * current primary clip.
 */
using Android.App;
using Android.Content;
using Pridavex.Core.Services;

namespace Pridavex.Droid.Services
{
    public class ClipboardService : IClipboardService
    {
        public void CopyToClipboard(string text)
        {
            var clipboard = (ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);
            clipboard.PrimaryClip = ClipData.NewPlainText("code", text);
        }
    }
}
