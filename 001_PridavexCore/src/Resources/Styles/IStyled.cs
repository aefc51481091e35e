namespace Pridavex.Core.Resources.Styles;

/// <summary>
/// Interface for common styles of objects like BasePageModel, BaseView.
/// </summary>
public interface IStyled
{
	XStyle Style { get; set; }
}
