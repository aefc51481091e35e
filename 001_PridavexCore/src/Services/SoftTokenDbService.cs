/*
 * Keeps SoftToken rows in SQLite and creates their table during construction, before any delete
 * runs.
 */
using Pridavex.Core.Services.Interfaces;
using SQLite;

namespace Pridavex.Core.Services;
using Entity.DB;

public class SoftTokenDbService : BaseDbService, ISoftTokenDbService
{
    public SoftTokenDbService(IAppFiles files) : base(files)
    {
        Init();
    }

    private void Init()
    {
        Connection.CreateTable<SoftToken>();
    }
    public void Delete(string id)
    {
        // Deletes by primary key through the inherited ExecWithRetries helper, passing 5.
        ExecWithRetries(() => Connection.Delete<SoftToken>(id), 5);
    }
}
