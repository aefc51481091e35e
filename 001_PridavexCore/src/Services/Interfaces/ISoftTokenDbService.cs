/*
 * Adds deletion of an entry by its string id to the base database service contract.
 */
namespace Pridavex.Core.Services.Interfaces
{
    public interface ISoftTokenDbService : IBaseDbService
    {
        void Delete(string id);
    }
}
