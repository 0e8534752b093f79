/*
 * Parent contract that child sessions notify when they enter and leave communication; it also
 * inherits the Sessions reservation contract with its sync object.
 */

namespace Torronix.ApciPlus.Architecture.Sessions
{
    internal interface IFunctionalSessionCordinatable : IReservable
    {
        /// <summary>
        /// A child session is entering (ie started communicating).
        /// </summary>
        bool ChildSessionEnter(ISession session);

        /// <summary>
        /// A child session is leaving (ie stopped communicating).
        /// </summary>
        bool ChildSessionLeave(ISession session);
    }
}
