/*
 * Starts location tracking and returns the last location seen.
 */
using MvvmCross.Plugin.Location;

namespace Pridavex.Core.Services.Interfaces;

public interface ILocationService
{
	Task TrackLocationAsync();

	MvxGeoLocation GetLastSeenLocation();
}
