/*
 * Turns an SVG resource into a platform image of optional width, height and scale.
 */
namespace Pridavex.Core.Services.Interfaces;

public interface IImageService
{
	object GetImageFromSvgResource(string imageResource, int width = 0, int height = 0, double scale = 0);
}
