/*
 * Listens to response subjects and keeps only the most recent error any of them reports, ignoring
 * values and completion. The exception is read and written under a lock, so HasError can be polled
 * from another thread while a subject fails. The subscription is not stored, so an added subject
 * cannot be detached from the gate.
 */
using System;
using System.Reactive.Subjects;

using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal class ErrorGate : IErrorGate
    {
        private readonly object locker = new object();
        private Exception exception;

        public Exception Exception
        {
            get
            {
                lock (locker)
                {
                    return exception;
                }
            }
            private set
            {
                lock (locker)
                {
                    exception = value;
                }
            }
        }

        public bool HasError => Exception != null;

        public void AddSubject(Subject<IResponse> subject)
        {
            subject.Subscribe(OnNext, OnError, OnCompleted);
        }

        private void OnError(Exception exception)
        {
            Exception = exception;
        }

        private void OnCompleted()
        {
        }

        private void OnNext(IResponse response)
        {
        }
    }
}
