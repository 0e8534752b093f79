/*
 * Plain data holder for running a test on a unit: test code, Msw part number, Rid, byte order,
 * security access level and estimated time.
 */
using System;
using Newtonsoft.Json;

namespace Torronix.ApciPlus.Architecture
{
    [Serializable()]
    internal class TestBinding : ITestBinding
    {
        /// <summary>
        /// Leaves every property at its default (null strings, zero numbers, false) until the
        /// internal setters fill them.
        /// </summary>
        public TestBinding()
        {

        }
        public TestBinding(string mswPartnumber, string code, ushort rid, byte securityAccessLevel, bool isBigEndian, ulong estimatedTime)
        {
            EstimatedTime = estimatedTime;
            TestCode = code;
            IsBigEndian = isBigEndian;
            Msw = mswPartnumber;
            Rid = rid;
            AccessLevel = securityAccessLevel;
        }
        [JsonProperty]
        public string Msw { get; internal set; }

        [JsonProperty]

        public string TestCode { get; internal set; }

        [JsonProperty]

        public ushort Rid { get; internal set; }

        [JsonProperty]

        public bool IsBigEndian { get; internal set; }

        [JsonProperty]

        public byte AccessLevel { get; internal set; }

        [JsonProperty]

        public ulong EstimatedTime { get; internal set; }
    }
}
