/*
 * Two XStyle instances built once and shared by every caller; they are mutable, so setting a
 * property on one changes it everywhere.
 */
namespace Pridavex.Core.Resources.Styles;

/// <summary>
/// Shared styles built from the colours of <see cref="ColorGuide"/>.
/// </summary>
public static class StyleGuide
{
	/// <summary>
	/// Text stays white when pressed; only the background darkens.
	/// </summary>
	public static XStyle PrimaryButtonStyle { get; } = new XStyle
	{
		Size = 16,
		Text = ColorGuide.White,
		TextPressed = ColorGuide.White,
		Background = ColorGuide.GrayDark,
		BackgroundPressed = ColorGuide.Black,
		BackgroundDisabled = ColorGuide.GrayMid,
		BorderRadius = 5,
	};

	public static XStyle SelectableBackgroundStyle { get; } = new XStyle
	{
		Background = ColorGuide.Transparent,
		BackgroundPressed = ColorGuide.GrayLight,
	};
}
