/*
 * Response status with a settable Success flag and a read-only Fail flag.
 */
using System.Net;

namespace Pridavex.Core.Infrastructure;

public interface IResponseWrapper
{
	HttpStatusCode StatusCode { get; set; }

	bool Success { get; set; }

	bool Fail { get; }
}
