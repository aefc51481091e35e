/*
 * Stores home realm records in SQLite, creating the HomeRealm and DbForbiddenAuthorizations tables
 * first, then finding records by their homeRealm value and deleting them by primary key.
 */
using Pridavex.Core.Entity.DB;
using Pridavex.Core.Services.Interfaces;
using SQLite;

namespace Pridavex.Core.Services;

public class HomeRealmDbService : BaseDbService, IHomeRealmDbService
{
    public HomeRealmDbService(IAppFiles files) : base(files)
    {
        // This runs in the constructor, so both tables exist before Find or Delete can be called.
        Init();
    }

    private void Init()
    {
        Connection.CreateTable<HomeRealm>();
        Connection.CreateTable<DbForbiddenAuthorizations>();
    }

    public HomeRealm Find(string homeRealm)
    {
        return Find<HomeRealm>(x => x.homeRealm == homeRealm);
    }

    public void Delete(string id)
    {
        ExecWithRetries(() => Connection.Delete<HomeRealm>(id), 5);
    }
}
