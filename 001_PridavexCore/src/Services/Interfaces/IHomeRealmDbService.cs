/*
 * Adds deletion of a home realm row by its key to the base data service.
 */
namespace Pridavex.Core.Services.Interfaces;

public interface IHomeRealmDbService : IBaseDbService
{
	void Delete(string homeRealmKey);
}
