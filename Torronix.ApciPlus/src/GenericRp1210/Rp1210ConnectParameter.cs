/*
 * One name and value pair of an RP1210 connect string, written as Name=Value.
 */
namespace Torronix.ApciPlus.GenericRp1210
{
    internal class Rp1210ConnectParameter
    {
        public Rp1210ConnectParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}={1}", this.Name, this.Value);
        }
    }
}
