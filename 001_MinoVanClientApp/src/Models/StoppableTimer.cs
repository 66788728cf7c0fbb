/*
 * Runs a callback once after a delay on the Xamarin.Forms device timer, and Stop can cancel runs
 * already scheduled. Each Start captures the current token source; Stop swaps in a fresh source
 * and cancels the old one, so pending ticks skip the callback while later Starts are scheduled
 * normally.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace MinoVan.Client.App.Models
{
    public class StoppableTimer
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;

        private CancellationTokenSource cancellation;

        public StoppableTimer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.cancellation = new CancellationTokenSource();
        }

        public void Start()
        {

            // The lambda must hold this captured source, not the field, or Stop's swap would leave
            // pending ticks uncancelled.
            var cts = this.cancellation; // safe copy
            Device.StartTimer(this.timespan,
                              () =>
            {
                if (cts.IsCancellationRequested) return false;
                this.callback();
                return false; // or true for periodic behavior
            });
        }

        public void Stop()
        {
            Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource()).Cancel(); // issued a StopSignal
        }

        public void Dispose()
        {
        }
    }
}
