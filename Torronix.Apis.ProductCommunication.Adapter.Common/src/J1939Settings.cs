/*
 * Communication settings for the SAE J1939 protocol that hold no values of their own. Cloning
 * makes a fresh instance, applying the settings to a connection does nothing, and the protocol and
 * the name are fixed.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    using System;
    using ApciPlus.Communication;

    public class J1939Settings : ICommunicationSettings
    {
        public static J1939Settings Default { get; } = new J1939Settings();

        public J1939Settings()
        {
        }

        /// <summary>
        /// The copy constructor has nothing to copy and only rejects null.
        /// </summary>
        public J1939Settings(J1939Settings other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
        }

        public object Clone()
        {
            return new J1939Settings(this);
        }

        public string Name => "SaeJ1939 Settings";

        /// <summary>
        /// This is empty and virtual, so a derived class can add its own connection setup.
        /// </summary>
        public virtual void ApplySettings(IConnection connection)
        {
        }

        public IProtocol AdapterProtocol => SaeJ1939.Protocol;

        public override string ToString()
        {
            return Name;
        }
    }
}
