/*
 * Declares a timer contract that is started, stopped, reset and updated, and reports time as a
 * float, milliseconds and raw ticks.
 */
using System.Threading;

namespace Dalledex.Core
{
    public interface ITimer
    {
        bool IsRunning {get;}

        void Start();
        void Stop();
        void Reset();
        void Update();

        bool IsHighResolution { get; }

        float Time { get; }
        long ElapsedMilliseconds { get; }
        long Frequency { get; }
        long ElapsedTicks { get; }
    }

}
