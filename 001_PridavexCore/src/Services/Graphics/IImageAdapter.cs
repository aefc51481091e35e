using NGraphics;

namespace Pridavex.Core.Services.Graphics;

/// <summary>
/// Adapter pattern for multiple platforms support.
/// </summary>
public interface IImageAdapter
{
	int ScreenScale { get; }

	IPlatform Platform { get; }

	Size ToPlatformSize(Size size);

	object ToPlatformImage(IImage image, float scale);
}
