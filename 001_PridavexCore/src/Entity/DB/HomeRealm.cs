/*
 * SQLite row mapping a string key to a home realm and an account id.
 */
using SQLite;

namespace Pridavex.Core.Entity.DB;

public class HomeRealm
{
	public HomeRealm()
	{
	}

	[PrimaryKey]
	public string? key { get; set; }

	public string? homeRealm { get; set; }

	public string? accountId { get; set; }


}
