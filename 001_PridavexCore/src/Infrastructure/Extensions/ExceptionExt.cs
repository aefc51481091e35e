/*
 * Formats an exception's type and message with the given method, file, line and extra info into
 * one multi-line text; a null exception leaves the type and message blank.
 */
namespace Pridavex.Core.Infrastructure.Extensions;

public static class ExceptionExt
{
	public static string TraceMessage(
		Exception? exception,
		string additionalInfo = "none",
		string methodName = "",
		string sourceFilePath = "",
		int lineNumber = 0)
	{
		return $" Error: {exception?.GetType().FullName}, \n Method: {methodName} \n" +
			   $" Source file path: {sourceFilePath} \n {exception?.Message} \n Line: {lineNumber}\n" +
			   $" Additional info: {additionalInfo}";
	}
}
