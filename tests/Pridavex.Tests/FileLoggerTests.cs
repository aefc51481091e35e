/*
 * Checks that two loggers of one provider writing 2000 lines in parallel leave exactly 2000 whole
 * lines, each made of time, level, logger name and message, none mixed into another.
 */
using Microsoft.Extensions.Logging;
using Pridavex.Core.Diagnostics;
using Xunit;

namespace Pridavex.Tests;

public class FileLoggerTests
{
    [Fact]
    public void Loggers_of_one_provider_logging_at_once_write_every_line_whole()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("pridavex-log-").FullName, "pridavex.log");
        using (var provider = new FileLoggerProvider(path, 250))
        {
            var loggers = new[] { provider.CreateLogger("First"), provider.CreateLogger("Second") };
            Parallel.For(0, 2000, i => loggers[i % 2].LogInformation("line {number}", i));
        }

        var lines = File.ReadAllLines(path);
        Assert.Equal(2000, lines.Length);
        Assert.All(lines, line => Assert.Matches(@"^\[[^\]]+\] \[Information\] \[(First|Second)\] line \d+$", line));
    }
}
