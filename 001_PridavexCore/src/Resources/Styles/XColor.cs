namespace Pridavex.Core.Resources.Styles;

/// <summary>
/// A platform-neutral RGBA colour with 0-255 components.
/// </summary>
public class XColor
{
	public int R { get; }
	public int G { get; }
	public int B { get; }
	public int A { get; }

	public XColor(int r, int g, int b, int a = 255)
	{
		R = r;
		G = g;
		B = b;
		A = a;
	}
}
