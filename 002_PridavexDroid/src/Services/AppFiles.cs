using Android.App;
using Pridavex.Core.Services.Interfaces;

namespace Pridavex.Droid.Services
{
    /// <summary>
    /// The database and the text log live in the app's private files folder.
    /// </summary>
    public class AppFiles : IAppFiles
    {
        public string GetAbsoluteSqliteDbPath() => Path.Combine(Application.Context.FilesDir.AbsolutePath, "pridavex.db3");

        public string GetAbsoluteTxtLogPath() => Path.Combine(Application.Context.FilesDir.AbsolutePath, "pridavex.log");
    }
}
