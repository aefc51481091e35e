/*
 * Wraps one sqlite-net connection, which the constructor opens against the app's database path,
 * and offers typed query, insert, update and delete helpers on it. Each helper runs its work
 * through ExecWithRetries or GetWithRetries. These retry only when SQLite reports the database
 * busy or locked, sleeping between attempts. Every other SQLite error, and the last failed
 * attempt, is logged and rethrown.
 */
using System.Linq.Expressions;
using System.Threading;
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Services.Interfaces;
using Microsoft.Extensions.Logging;
using SQLite;

namespace Pridavex.Core.Services;

public class BaseDbService : IBaseDbService
{
    private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<BaseDbService>();

    protected IAppFiles AppFiles;

    public SQLiteConnection Connection { get; }

    public BaseDbService(IAppFiles appFiles)
    {
        AppFiles = appFiles;
        Connection = CreateConnection();
    }

    /// <summary>
    /// ReadWrite plus Create opens the file or makes it if absent. FullMutex and the locking
    /// connection type serialize use across threads. The final true is sqlite-net's
    /// storeDateTimeAsTicks flag.
    /// </summary>
    protected SQLiteConnection CreateConnection()
    {
        var connectionString = new SQLiteConnectionString(
            AppFiles.GetAbsoluteSqliteDbPath(),
            SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
            true);
        return new SQLiteConnectionWithLock(connectionString);
    }

    /// <summary>
    /// With the default count of 5 the action runs up to six times, waiting 500 ms between tries,
    /// about 2.5 s in all before the error is logged and rethrown. Exceptions other than
    /// SQLiteException pass through without retry or logging.
    /// </summary>
    protected void ExecWithRetries(Action operation, int retryCounter = 5)
    {
        try
        {
            operation();
        }
        catch (SQLiteException exc)
        {
            if ((exc.Result == SQLite3.Result.Busy || exc.Result == SQLite3.Result.Locked) && retryCounter != 0)
            {
                Thread.Sleep(500);
                ExecWithRetries(operation, --retryCounter);
            }
            else
            {
                Log.LogError(exc, exc.Message);
                throw;
            }
        }
    }

    /// <summary>
    /// Same scheme as ExecWithRetries for calls that return a value, but waiting 250 ms, so at most
    /// about 1.25 s of waiting with the default count.
    /// </summary>
    protected T GetWithRetries<T>(Func<T> operation, int retryCounter = 5)
    {
        try
        {
            return operation();
        }
        catch (SQLiteException exc)
        {
            if ((exc.Result == SQLite3.Result.Busy || exc.Result == SQLite3.Result.Locked) && retryCounter != 0)
            {
                Thread.Sleep(250);
                return GetWithRetries(operation, --retryCounter);
            }

            Log.LogError(exc, exc.Message);
            throw;
        }
    }

    public List<T> GetItems<T>(Expression<Func<T, bool>> filter = null) where T : class, new()
    {
        return GetWithRetries(() =>
        {
            // Without a filter every row of T's table is read.
            var query = Connection.Table<T>();
            if (filter is not null)
            {
                query = query.Where(filter);
            }
            return query.ToList();
        });
    }

    public virtual T Get<T>(object primaryKey) where T : class, new()
    {
        return GetWithRetries(() =>
        {
            try
            {
                // No row with that key gives null; other errors reach GetWithRetries, which
                // retries busy or locked ones and rethrows the rest.
                return Connection.Get<T>(primaryKey);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        });
    }

    public virtual void Insert<T>(T data)
    {
        ExecWithRetries(() => Connection.Insert(data));
    }

    public virtual void Update<T>(T data)
    {
        ExecWithRetries(() => Connection.Update(data));
    }

    public virtual void UpdateAll<T>(IEnumerable<T> data) where T : class, new()
    {
        ExecWithRetries(() => Connection.UpdateAll(data));
    }

    public virtual T Find<T>(Expression<Func<T, bool>> filter) where T : class, new()
    {
        return GetWithRetries(() =>
        {
            return Connection.Find(filter);
        });
    }

    public virtual void Delete<T>(T data)
    {
        ExecWithRetries(() => Connection.Delete(data));
    }

    public virtual int Count<T>(Expression<Func<T, bool>> filter = null) where T : class, new()
    {
        return GetWithRetries(() =>
        {
            return filter is null ? Connection.Table<T>().Count() : Connection.Table<T>().Count(filter);
        });
    }
}
