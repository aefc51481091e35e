/*
 * Target platforms, with None as the default zero value.
 */
namespace Pridavex.Core.Infrastructure.Enums;

public enum Platform
{
	None,
	Android,
	iOS,
	Uwp
}
