/*
 * Gives a step time and an elapsed time, each computed for an interval.
 */
namespace Pridavex.Core.ViewModels.TokenGeneration
{
    using System;

    public interface ITOTPAlgorithmTimePeriodService
    {
        DateTime GetStepTime(int interval);

        TimeSpan GetElapsedTime(int interval);
    }
}
