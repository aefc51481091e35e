using NGraphics;
using Pridavex.Core.Services.Interfaces;

namespace Pridavex.Core.Services.Graphics;

/// <summary>
/// Renders the SVG images embedded in Core into platform images through the image adapter.
/// </summary>
public class ImageService : IImageService
{
	private const string ResourcePrefix = "Pridavex.Core.Resources.Images.";

	private readonly IImageAdapter adapter;

	public ImageService(IImageAdapter adapter)
	{
		this.adapter = adapter;
	}

	/// <summary>
	/// Returns null when no SVG named imageResource is embedded. A width or height of 0 or less
	/// takes the SVG's own; a scale of 0 takes the adapter's screen scale.
	/// </summary>
	public object GetImageFromSvgResource(string imageResource, int width = 0, int height = 0, double scale = 0)
	{
		using var stream = typeof(ImageService).Assembly.GetManifestResourceStream(ResourcePrefix + imageResource + ".svg");
		if (stream == null)
		{
			return null;
		}

		Graphic graphic;
		using (var reader = new StreamReader(stream))
		{
			graphic = Graphic.LoadSvg(reader);
		}

		var size = new Size(
			width > 0 ? width : graphic.Size.Width,
			height > 0 ? height : graphic.Size.Height);

		if (scale == 0)
		{
			scale = adapter.ScreenScale;
		}

		var canvas = adapter.Platform.CreateImageCanvas(size, scale);
		graphic.Draw(canvas);
		var image = canvas.GetImage();

		return adapter.ToPlatformImage(image, (float)scale);
	}
}
