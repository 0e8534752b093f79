// Stands in for the device's network activity indicator: counts the HTTP requests the app and its libraries have open.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace BeldaRen.Host.Platform
{
    /// <summary>
    /// Follows every HttpClient request of the process through the runtime's diagnostic events,
    /// so the host knows when the app is still waiting for a server.
    /// </summary>
    public class NetworkActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        const string RequestEvent = "System.Net.Http.Request";
        const string ResponseEvent = "System.Net.Http.Response";

        readonly List<IDisposable> subscriptions = new List<IDisposable>();
        int open;
        long lastChangeTicks = DateTime.UtcNow.Ticks;

        public NetworkActivity()
        {
            subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
        }

        /// <summary>
        /// True while no request is open and none has ended for the given time.
        /// </summary>
        public bool IsQuietFor(TimeSpan time)
        {
            return Volatile.Read(ref open) == 0 && DateTime.UtcNow.Ticks - Interlocked.Read(ref lastChangeTicks) >= time.Ticks;
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                lock (subscriptions)
                {
                    subscriptions.Add(listener.Subscribe(this, name => name == RequestEvent || name == ResponseEvent));
                }
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == RequestEvent)
            {
                Interlocked.Increment(ref open);
            }
            else if (value.Key == ResponseEvent)
            {
                Interlocked.Decrement(ref open);
            }

            Interlocked.Exchange(ref lastChangeTicks, DateTime.UtcNow.Ticks);
        }

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }
    }
}
