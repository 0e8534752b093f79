/*
 * The fingerprint a tester leaves in a Tea2 ECU: the tester identity (up to seven characters) and
 * the date. A fingerprint read from the ECU also tells which kind it is and, for the ECU and the
 * fixed programming session fingerprints, which one. Data is the identity in ISO 8859-1 followed
 * by year (since 2000), month and day, one byte each.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class Fingerprint : IFingerprint
    {
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// A fingerprint of the given tester, dated today.
        /// </summary>
        public Fingerprint(string testerIdentity)
        {
            TesterIdentity = testerIdentity;
            Date = DateTime.Today;
        }

        public Fingerprint(ApciDef.Fingerprint apciFingerprint, FingerprintType type)
        {
            TesterIdentity = apciFingerprint.value;
            Date = new DateTime(2000 + apciFingerprint.year % 100, apciFingerprint.month, apciFingerprint.day);
            Type = type;
        }

        public Fingerprint(ApciDef.Fingerprint apciFingerprint, FingerprintType type, byte id)
            : this(apciFingerprint, type)
        {
            Id = id;
        }

        public string TesterIdentity { get; set; }

        public DateTime Date { get; set; }

        public FingerprintType Type { get; }

        public byte Id { get; }

        public byte[] Data
        {
            get
            {
                var data = new List<byte>();
                if (TesterIdentity != null)
                {
                    data.AddRange(IsoLatin1.GetBytes(TesterIdentity));
                }

                data.Add((byte)(Date.Year - 2000));
                data.Add((byte)Date.Month);
                data.Add((byte)Date.Day);
                return data.ToArray();
            }
        }

        /// <summary>
        /// Whether the driver returned a real fingerprint: a tester identity and a date that
        /// exists.
        /// </summary>
        public static bool IsVaidApciFingerprint(ApciDef.Fingerprint apciFingerprint)
        {
            return apciFingerprint != null &&
                   !string.IsNullOrWhiteSpace(apciFingerprint.value) &&
                   apciFingerprint.month >= 1 && apciFingerprint.month <= 12 &&
                   apciFingerprint.day >= 1 &&
                   apciFingerprint.day <= DateTime.DaysInMonth(2000 + apciFingerprint.year % 100, apciFingerprint.month);
        }

        public override string ToString()
        {
            return string.Format("{0} {1:yyyy-MM-dd}", TesterIdentity, Date);
        }
    }
}
