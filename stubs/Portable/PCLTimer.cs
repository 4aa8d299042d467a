// Replaces the PCLTimer package (PCLTimer.PCLTimer); hands on to System.Threading.Timer.
using System;
using System.Threading;

namespace PCLTimer
{
    public sealed class PCLTimer : IDisposable
    {
        private readonly Timer _timer;

        public PCLTimer(Action callback, TimeSpan dueTime, TimeSpan period)
        {
            _timer = new Timer(state => callback(), null, dueTime, period);
        }

        public void Change(TimeSpan dueTime, TimeSpan period)
        {
            _timer.Change(dueTime, period);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
