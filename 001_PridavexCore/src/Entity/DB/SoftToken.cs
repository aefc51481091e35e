/*
 * SQLite row keyed by id, holding a position and a dirty flag.
 */
using SQLite;

namespace Pridavex.Core.Entity.DB;

public class SoftToken
{
	public SoftToken()
	{
	}

	[PrimaryKey]
	public string? ID { get; set; }
	public int position { get; set; }
	public bool IsDirty { get; set; }
}
