/*
 * Defines a disposable mailbox for J1587 receive messages. Callers read it with GetNextMessage,
 * narrow what arrives with filters, and track an expected message count through SetCount, IncCount
 * and AddCount. Messages enter through PutMessage, InsertMessage and InsertMessagePage2.
 * Save192MessagePart and GetComplete192Message hold message parts until a complete message can be
 * handed out through the out parameter.
 */

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    public interface IMailbox : System.IDisposable
    {
        J1587ReceiveMessage GetNextMessage();
        /// <summary>
        /// A uint overload sits beside the ulong SetCount below, so a call with a uint argument
        /// binds here and not to the ulong version.
        /// </summary>
        void SetCount(uint count);
        bool AddFilter(MailboxFilter filter);
        void ClearAllFilters();
        void ClearFilters();

        /// <summary>
        /// While this mail box has messages in its mail box, increase the count, and free those messages.
        /// </summary>
        /// <returns>true if there where want to get (and we got), false if there where not enough, or user abord</returns>
        bool IncCount();

        /// <summary>
        /// While this mail box has messages in its mail box, increase the count, and free those messages.
        /// </summary>
        bool AddCount(ulong ulAddCount);

        /// <summary>
        /// Set the wanted number of messages to receive
        /// </summary>
        /// <param name="ulInCount">the wanted number of messages to receive</param>
        void SetCount(ulong ulInCount);

        void PutMessage(J1587ReceiveMessage RealInMessage);
        void Save192MessagePart(J1587ReceiveMessage TempMessage);
        bool GetComplete192Message(out J1587ReceiveMessage TempMessage);
        void InsertMessage(J1587ReceiveMessage Message);
        void InsertMessagePage2(J1587ReceiveMessage Message);
    }
}
