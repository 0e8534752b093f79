using System.Collections.Generic;
using System.Linq;

namespace BeldaRen.Model.BitSegmentM
{
    /// <summary>
    /// bitField is not initialised, so it is null when the JSON omits the key.
    /// </summary>
    public class BitSegmentModel
    {
        public List<BitField> bitField { get; set; }

        // The injector cut-out result from the ECU's bits: "ok" where the injector's bit is set,
        // "nok" where it is clear, null where bitField has no bit for it.
        public string Injector1 => Injector("Injector1");
        public string Injector2 => Injector("Injector2");
        public string Injector3 => Injector("Injector3");
        public string Injector4 => Injector("Injector4");
        public string Injector5 => Injector("Injector5");
        public string Injector6 => Injector("Injector6");

        private string Injector(string identifier)
        {
            var bit = bitField?.FirstOrDefault(field => field.name?.identifier == identifier);
            return bit?.value == null ? null : bit.value.enumVal == 1 ? "ok" : "nok";
        }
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
