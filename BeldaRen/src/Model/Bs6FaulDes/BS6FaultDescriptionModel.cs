/*
 * Models a list of DTC descriptions, each with a serial number, a code and text, all stored as
 * strings.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.Bs6FaulDes
{
    public class Bs6FaulDesModel
    {
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<DTCList> DTCList { get; set; } = new List<DTCList>();
    }

    public class DTCList
    {
        public string Sno { get; set; }
        public string DTCDescription { get; set; }
        public string DTCCode { get; set; }
    }
}
