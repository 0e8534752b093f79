/*
 * Gathers security-access contracts: factory delegate shapes that build Security objects, a narrow
 * IReservable that exposes only a synchronization object, a two-state SecurityMode, and the public
 * SecurityAccessLevel enumeration that follows the table below. SecurityAccessLevel members are
 * the consecutive odd numbers 1 to 95 in declaration order, so the k-th member is 2k−1; for
 * example, the sixth, DidReadAccessLevel1, is 11, which is 0x0B, the bit mask 00001011 in the
 * table. Reserved members carry their value in hex in the name, so Reserved1D is 0x1D, or 29. The
 * largest value, 95, fits in a byte, so a cast to the byte securityLevel parameters of
 * IIso14229Server loses nothing.
 */
namespace Torronix.ApciPlus.Architecture.Security
{
    /// <summary>
    /// Factory shape that builds a Security from a SecurityCollection&lt;Key&gt; and a key. Because
    /// both use the same type parameter, the key must have the collection's key type, and a
    /// mismatch is caught at compile time.
    /// </summary>
    internal delegate Security CreateSecurityDelegate<Key>(SecurityCollection<Key> collection, Key key);
    /// <summary>
    /// Two-key factory shape. C# treats the one- and two-type-parameter forms as distinct delegate
    /// types even though they share a name. Here parent resolves to the IReservable declared in
    /// this namespace, which exposes only SyncObject, and not to the Sessions namespace's
    /// IReservable with its Reserve and Unreserve. The compiler searches the enclosing namespace
    /// first.
    /// </summary>
    internal delegate Security CreateSecurityDelegate<Key1, Key2>(IReservable parent, Key1 key1, Key2 key2);

    /// <summary>
    /// Shares its name with Torronix.ApciPlus.Architecture.Sessions.IReservable, which adds
    /// Reserve, Unreserve, IsReserved and EnsureNotReserved. Code in this namespace binds to this
    /// narrower interface unless it qualifies the name. A class that implements both interfaces can
    /// satisfy both SyncObject members with a single public property.
    /// </summary>
    internal interface IReservable
    {
        /// <summary>
        /// Object used for synchronization by code that holds this interface. It is the only
        /// member, so this variant carries no reservation bookkeeping.
        /// </summary>
        object SyncObject { get; }
    }

    /// <summary>
    /// Two-state direction flag. With no explicit values, Enter is 0 and Leave is 1, so
    /// default(SecurityMode) is Enter.
    /// </summary>
    internal enum SecurityMode
    {
        Enter,
        Leave
    }

    // From CI-ISO 14229-1:2006(E/SV) - Table 48  
    // 
    // Sec. level                  Sec. level
    // prog.          Bit mask     indicator     Security level name 
    // ----------------------------------------------------------------------- 
    // -- -- 00000001 -- -- 1  (0x01) ecuReprogramming
    // -- -- 00000011 -- -- 2  (0x03) --
    // -- -- 00000101 -- -- 3  (0x05) --
    // -- -- 00000111 -- -- 4  (0x07) onVehicleTest
    // -- -- 00001001 -- -- 5  (0x09) onVehicleTestAntiTampering
    // 0x 0x 00001011 01 0x 6  (0x0B) didReadAccessLevel1
    // 0x 0x 00001101 03 0x 7  (0x0D) didReadAccessLevel2
    // 0x 0x 00001111 05 0x 8  (0x0F) didReadAccessLevel3
    // 0x 0x 00010001 07 0x 9  (0x11) didReadAccessLevel4
    // -- -- 00010011 -- -- 10 (0x13) --
    // 0x 0x 00010101 11 0x 11 (0x15) didReadWriteAccessLevel1
    // 0x 0x 00010111 13 0x 12 (0x17) didReadWriteAccessLevel2
    // 0x 0x 00011001 15 0x 13 (0x19) didReadWriteAccessLevel3
    // 0x 0x 00011011 17 0x 14 (0x1B) didReadWriteAccessLevel4
    // -- -- 00011101 -- -- 15 (0x1D) --
    // -- -- 00011111 -- -- 16 (0x1F) --
    // -- -- 00100001 -- -- 17 (0x21) --
    // -- -- 00100011 -- -- 18 (0x23) --
    // -- -- 00100101 -- -- 19 (0x25) --
    // -- -- 00100111 -- -- 20 (0x27) --
    // 0x 0x 00101001 21 0x 21 (0x29) directMemoryAccessLevel1
    // 0x 0x 00101011 23 0x 22 (0x2B) directMemoryAccessLevel2
    // 0x 0x 00101101 25 0x 23 (0x2D) directMemoryAccessLevel3
    // 0x 0x 00101111 27 0x 24 (0x2F) directMemoryAccessLevel4
    // 0x 0x 00110001 29 0x 25 (0x31) independentOnVehicleTest
    // 0x 0x 00110011 31 0x 26 (0x33) independentDidReadAccess
    // 0x 0x 00110101 33 0x 27 (0x35) independentDidReadWriteAccess
    // 0x 0x 00110111 35 0x 28 (0x37) independentDirectMemoryReadAccess
    // 0x 0x 00111001 37 0x 29 (0x39) independentDirectMemoryReadWriteAccess
    // -- -- 00111011 -- -- 42 (0x3B) --
    // -- -- 00111101 -- -- 43 (0x3D) --
    // -- -- 00111111 -- -- 44 (0x3F) --
    // -- -- 01000001 -- -- 45 (0x41) --
    // -- -- 01000011 -- -- 46 (0x43) --
    // -- -- 01000101 -- -- 47 (0x45) --
    // -- -- 01000111 -- -- 48 (0x47) --
    // -- -- 01001001 -- -- 49 (0x49) --
    // -- -- 01001011 -- -- 50 (0x4B) --
    // -- -- 01001101 -- -- 51 (0x4D) --
    // -- -- 01001111 -- -- 52 (0x4F) --
    // -- -- 01010001 -- -- 53 (0x51) --
    // -- -- 01010011 -- -- 54 (0x53) --
    // -- -- 01010101 -- -- 55 (0x55) --
    // -- -- 01010111 -- -- 56 (0x57) --
    // -- -- 01011001 -- -- 57 (0x59) --
    // -- -- 01011011 -- -- 58 (0x5B) --
    // -- -- 01011101 -- -- 59 (0x5D) --
    // -- -- 01011111 -- -- 60 (0x5F) --               

    /// <summary>
    /// Security access levels for the UDS protocol
    /// </summary>
    public enum SecurityAccessLevel
    {

        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        EcuReprogramming = 1,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved03 = 3,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved05 = 5,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        OnVehicleTest = 7,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        OnVehicleTestAntiTampering = 9,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadAccessLevel1 = 11,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadAccessLevel2 = 13,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadAccessLevel3 = 15,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadAccessLevel4 = 17,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved13 = 19,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadWriteAccessLevel1 = 21,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadWriteAccessLevel2 = 23,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadWriteAccessLevel3 = 25,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DidReadWriteAccessLevel4 = 27,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved1D = 29,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved1F = 31,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved21 = 33,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved23 = 35,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved25 = 37,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved27 = 39,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DirectMemoryAccessLevel1 = 41,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DirectMemoryAccessLevel2 = 43,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DirectMemoryAccessLevel3 = 45,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        DirectMemoryAccessLevel4 = 47,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        IndependentOnVehicleTest = 49,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        IndepententDidReadAccess = 51,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        IndepententDidReadWriteAccess = 53,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        IndependentDirectMemoryReadAccess = 55,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        IndependentDirectMemoryReadWriteAccess = 57,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved3B = 59,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved3D = 61,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved3F = 63,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved41 = 65,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved43 = 67,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved45 = 69,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved47 = 71,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved49 = 73,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved4B = 75,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved4D = 77,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved4F = 79,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved51 = 81,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved53 = 83,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved55 = 85,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved57 = 87,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved59 = 89,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved5B = 91,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved5D = 93,
        /// <summary>
        /// One of the specified security access levels for UDS
        /// </summary>
        Reserved5F = 95
    }
}
