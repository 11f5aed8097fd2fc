/*
 * ListenForSignal starts a background task that blocks until the given Unix signal arrives once,
 * then raises OnSignalRaised with a null sender; the event does not say which signal arrived.
 */
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Threading.Tasks;

namespace ModuleShared
{
    public static class UnixSignals
    {
        public static event EventHandler<EventArgs> OnSignalRaised;

        public static void ListenForSignal(Signum signal)
        {
            Task.Factory.StartNew(() =>
            {
                var us = new UnixSignal(signal);
                us.WaitOne();
                OnSignalRaised?.Invoke(null, EventArgs.Empty);
            });
        }
    }
}
