namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Defines the available data stream options.
	/// </summary>
	internal enum DataStreamOption
	{
        /// <summary>
        /// Will receive ongoing as soon as available.
        /// </summary>
        Instant,

        /// <summary>
        /// Will receive ongoing stop-relay
        /// </summary>
        Replayabe,

        /// <summary>
        /// Will return all values that got captured when the buffer is completed.
        /// </summary>
        OnCompeleted,

        /// <summary>
        /// Will return all value available. For instanse if a buffer is of size 10, and only 5 was captured, 
        /// then 5 values will be returned, but delayed according to the buffer time out or when the buffer is full.
        /// </summary>
        LastGoodKnown,

        /// <summary>
        /// The subject kinds that give these options: a plain subject serves <see cref="Instant"/>, a replay
        /// subject <see cref="Replayabe"/>, an asynchronous subject <see cref="OnCompeleted"/> and a behavior
        /// subject <see cref="LastGoodKnown"/>.
        /// </summary>
        Subject = Instant,
        ReplaySubject = Replayabe,
        AsynchronousSubject = OnCompeleted,
        BehaviorSubject = LastGoodKnown,

        /// <summary>
        /// The option of a request's own stream, which receives ongoing as soon as available.
        /// </summary>
        Request = Instant

    }
}
