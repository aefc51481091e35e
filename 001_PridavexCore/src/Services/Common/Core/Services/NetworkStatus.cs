/*
 * Outcome kinds of a network call, with None as the default value.
 */
namespace Pridavex.Core.Services.Common.Core.Services;

public enum NetworkStatus
{
	None,
	Undefined,
	Success,
	NotReachable,
	Redirect,
	ServiceUnavailable,
	RequestCanceled,
	UnAuthorised,
}
