/*
 * Splits the current local clock time into fixed periods. GetStepTime rounds the time down to the
 * start of the current period, and GetElapsedTime returns how far into that period now is. For
 * example, 10:00:47 with a 30 s period gives 10:00:30 and 17 s.
 */
namespace Pridavex.Core.ViewModels.TokenGeneration;

public class TOTPAlgorithmTimePeriodService : ITOTPAlgorithmTimePeriodService
{
    public DateTime GetStepTime(int timeperiodInSec)
    {
        var span = TimeSpan.FromSeconds(timeperiodInSec);
        var nowTicks = DateTime.Now.Ticks;
        var step = nowTicks / span.Ticks;
        var stepTime = new DateTime(step * span.Ticks);

        return stepTime;
    }

    public TimeSpan GetElapsedTime(int timeperiodInSec)
    {
        var nowTime = DateTime.Now;
        var stepTime = GetStepTime(timeperiodInSec);
        var elapsedTime = nowTime - stepTime;

        return elapsedTime;
    }
}
