/*
 * Puts the given text on the platform clipboard.
 */
namespace Pridavex.Core.Services;

public interface IClipboardService
{
	void CopyToClipboard(string text);
}
