/*
 * SQLite row holding a forbidden auth id; each new instance gets a fresh random Guid as key.
 */
using SQLite;

namespace Pridavex.Core.Entity.DB;

public class DbForbiddenAuthorizations
{
	public DbForbiddenAuthorizations()
	{
		Id = Guid.NewGuid();
	}

	public DbForbiddenAuthorizations(string forbiddenAuthId) : this()
	{
		ForbiddenAuthId = forbiddenAuthId;
	}

	[PrimaryKey]
	public Guid Id { get; set; }

	public string? ForbiddenAuthId { get; set; }
}
