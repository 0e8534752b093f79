using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// This class is used to create a stop observable to be able to push values
	/// to an observer and at the end call Stop
	/// </summary>
	/// <seealso cref="System.IObservable{System.Boolean}" />
	/// <seealso cref="System.IDisposable" />
	internal class StopObservable : IObservable<bool>, IDisposable
	{
		/// <summary>
		/// Set to null by Dispose, after which Subscribe throws unless Stop has already run.
		/// </summary>
		private List<IObserver<bool>> observers = new List<IObserver<bool>>();
		private bool isCompleted;

		/// <summary>
		/// Releases all resources used by this <see cref="StopObservable" /> object.
		/// </summary>
		public void Dispose()
		{
			observers = null;
		}

		/// <summary>
		/// Use this method to stop observable and observer with finalization
		/// </summary>
		public void Stop()
		{
			// Completes every subscriber before marking the observable as finished, so later
			// subscribers complete at once. A copy of the list is walked, so a subscriber may
			// dispose its subscription while it completes.
			observers?.ToList().ForEach(observer => observer.OnCompleted());
			isCompleted = true;
		}

		/// <summary>
		/// Subscription for stop result
		/// </summary>
		public IDisposable Subscribe(IObserver<bool> observer)
		{
			if (isCompleted)
			{
				observer.OnCompleted();
				// Returns this instance as the subscription, so disposing it disposes the whole
				// observable, not one observer.
				return this;
			}

			observers.Add(observer);
			return new Subscription(observers, observer);
		}

		private sealed class Subscription : IDisposable
		{
			private readonly List<IObserver<bool>> list;
			private readonly IObserver<bool> observer;

			public Subscription(List<IObserver<bool>> list, IObserver<bool> observer)
			{
				this.list = list;
				this.observer = observer;
			}

			public void Dispose()
			{
				list.Remove(observer);
			}
		}
	}
}
