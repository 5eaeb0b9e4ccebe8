using System.Diagnostics;

namespace PQComplaintAPI.Common
{
    /// <summary>
    /// Times one request for the request logs.
    /// </summary>
    public class TimerElapsed
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public void StartTimer() => _stopwatch.Restart();

        /// <summary>
        /// Stops the timer and returns the elapsed milliseconds.
        /// </summary>
        public double StopTimer()
        {
            _stopwatch.Stop();
            return _stopwatch.Elapsed.TotalMilliseconds;
        }
    }
}
