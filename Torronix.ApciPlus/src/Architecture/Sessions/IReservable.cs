/*
 * Defines how an object is held by one user at a time. A user calls Reserve with itself as the
 * reserver, and it releases with Unreserve using that same reserver object, whose bool result
 * reports whether the release took effect. IsReserved reports the state without throwing, while
 * the EnsureNotReserved overloads throw instead. SyncObject supplies the lock that guards work
 * done through this interface.
 */
namespace Torronix.ApciPlus.Architecture.Sessions
{
    /// <summary>
    /// Shares its name with the narrower IReservable in the Security namespace. Types in
    /// Architecture.Sessions, such as IFunctionalSessionCordinatable, resolve to this one, and a
    /// single SyncObject property can implement both interfaces.
    /// </summary>
    internal interface IReservable
    {
        /// <summary>
        /// Throw exception if the session is being used by someone else.
        /// </summary>
        void EnsureNotReserved();

        /// <summary>
        /// If the session is being used by someone else, or not reserved at all, throw an exception.
        /// Used in debug situations.
        /// 
        /// Mandatory at IEcu level since you must have a valid ECU.
        /// Mandatory at IIso15765Session since you need a valid connection to talk on.
        /// Mandatory at ISoftwareDownload since two different components may not simultaneously download software to the same ECU.
        /// Not required at IUdsSession since UDS isnt controlled/secured, only talks to ECUs provided previously by IEcu.
        /// Not required at Study since a Tasking Session may be running.
        /// 
        /// </summary>
        void EnsureNotReserved(object reserver);

        /// <summary>
        /// Return true if the session is being used.
        /// </summary>
        bool IsReserved();

        /// <summary>
        /// Get the object which is used for synchronization inside functions which accept this interface.
        /// 
        /// IEcu We want both exclusive communication and exclusive updating of IEcu. As such it returns its InternalSync object.
        /// IIso15765Session As only one message request at a time will be sent, we returns our InternalSync object.
        /// ISoftwareDownload InternalSync object makes sure that more than one download is performed at a time.
        /// IUdsSession IUdsSession is not a session, it is a branch towards different objects, like the Iso15765 session. However different UdsSessions wont affect any.
        ///        external state so no additional SyncObject needs to be provided.
        /// IStudy  Study is regarded a singleton at the moment. Visio ensures that only one study exists at present time.
        /// 
        /// </summary>
        object SyncObject { get; }

        /// <summary>
        /// Reserve this session for your usage.
        /// </summary>
        void Reserve(object reserver);

        /// <summary>
        /// Free the session for other users.
        /// </summary>
        /// <returns> Return true if successfully freed, else false, e.g in debug situations.</returns>
        bool Unreserve(object reserver);
    }
}
