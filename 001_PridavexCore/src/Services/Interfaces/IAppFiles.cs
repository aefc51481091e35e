/*
 * Gives absolute paths to the SQLite database and the text log file.
 */
using MvvmCross.Base;

namespace Pridavex.Core.Services.Interfaces;

public interface IAppFiles
{
	string GetAbsoluteSqliteDbPath();
	string GetAbsoluteTxtLogPath();
}
