/*
 * Fixed XColor values kept as static singletons, so every caller gets the same instances; all but
 * Transparent are fully opaque through XColor's default alpha of 255.
 */
namespace Pridavex.Core.Resources.Styles;

/// <summary>
/// The app's shared colours.
/// </summary>
public static class ColorGuide
{
	public static XColor Black { get; } = new XColor(0, 0, 0);
	public static XColor White { get; } = new XColor(255, 255, 255);
	/// <summary>
	/// With alpha 0 the RGB values have no visible effect.
	/// </summary>
	public static XColor Transparent { get; } = new XColor(0, 0, 0, 0);
	public static XColor GrayLight { get; } = new XColor(238, 238, 238);
	public static XColor GrayMid { get; } = new XColor(158, 158, 158);
	public static XColor GrayDark { get; } = new XColor(97, 97, 97);
	public static XColor Delete { get; } = new XColor(211, 47, 47);
	public static XColor Warning { get; } = new XColor(245, 124, 0);
	public static XColor TextCaption { get; } = new XColor(117, 117, 117);
}
