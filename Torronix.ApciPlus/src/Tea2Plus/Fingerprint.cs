/*
 * The fingerprint a tester leaves in a Tea2Plus ECU when it writes to it: the tester identity (the
 * seven characters derived from the partner or dealer id) and the date. Data is what is written
 * to the fingerprint data identifiers: year (since 2000), month and day, one byte each, followed
 * by the tester identity in ISO 8859-1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2Plus
{
    [Serializable]
    public class Fingerprint : IFingerprint
    {
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// A fingerprint of the given tester, dated today.
        /// </summary>
        public Fingerprint(string testerIdentity)
            : this(testerIdentity, DateTime.Today)
        {
        }

        public Fingerprint(string testerIdentity, DateTime date)
        {
            TesterIdentity = testerIdentity;
            Date = date;
        }

        public string TesterIdentity { get; set; }

        public DateTime Date { get; set; }

        public byte[] Data
        {
            get
            {
                var data = new List<byte>
                {
                    (byte)(Date.Year - 2000),
                    (byte)Date.Month,
                    (byte)Date.Day
                };
                if (TesterIdentity != null)
                {
                    data.AddRange(IsoLatin1.GetBytes(TesterIdentity));
                }

                return data.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1:yyyy-MM-dd}", TesterIdentity, Date);
        }
    }
}
