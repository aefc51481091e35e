/*
 * Bit flags that combine freely, e.g. Spacing | Uppercase is 5.
 */
namespace Pridavex.Core.Services.Cryptography;

[Flags]
public enum SecretFormatFlags
{
	None = 0x0,
	Spacing = 0x1,
	Padding = 0x2,
	Uppercase = 0x4
}
