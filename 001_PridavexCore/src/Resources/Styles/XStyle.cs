namespace Pridavex.Core.Resources.Styles;

/// <summary>
/// Platform-neutral look of a view. A null colour leaves the view's own colour as it is.
/// </summary>
public class XStyle
{
	public int Size { get; set; }
	public int LineHeight { get; set; }
	public int BorderWidth { get; set; }
	public int BorderRadius { get; set; }

	public XColor Text { get; set; }
	public XColor TextPressed { get; set; }
	public XColor TextHint { get; set; }
	public XColor TextHintPressed { get; set; }
	public XColor Background { get; set; }
	public XColor BackgroundPressed { get; set; }
	public XColor BackgroundDisabled { get; set; }
	public XColor BorderColor { get; set; }
	public XColor BorderColorFocused { get; set; }
	public XColor BorderColorPressed { get; set; }
}
