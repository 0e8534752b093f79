using System.Collections.Generic;

namespace BeldaRen.Model.BitSegmentM
{
    /// <summary>
    /// bitField is not initialised, so it is null when the JSON omits the key.
    /// </summary>
    public class BitSegmentModel
    {
        public List<BitField> bitField { get; set; }

        // The injector cut-out result: "ok" or not, one per injector.
        public string Injector1 { get; set; }
        public string Injector2 { get; set; }
        public string Injector3 { get; set; }
        public string Injector4 { get; set; }
        public string Injector5 { get; set; }
        public string Injector6 { get; set; }
    }
    public class Name
    {
        public string identifier { get; set; }
    }

    public class Value
    {
        /// <summary>
        /// enumVal is an int, so a bit value that is not a whole number fails to deserialize.
        /// </summary>
        public int enumVal { get; set; }
    }

    public class BitField
    {
        public Name name { get; set; }
        public Value value { get; set; }
    }
}
