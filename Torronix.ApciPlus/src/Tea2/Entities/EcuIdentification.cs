/*
 * What a Tea2 ECU tells about itself: its components (hardware, software and data sets), serial
 * number, make, production date and the raw hardware and software information texts.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.ApciWrapper;

namespace Torronix.ApciPlus.Tea2.Entities
{
    [Serializable]
    public class EcuIdentification : IEcuIdentification
    {
        public EcuIdentification()
        {
            Components = new Components();
        }

        /// <summary>
        /// The identification given by the MID information of the driver.
        /// </summary>
        public EcuIdentification(ApciDef.MidInfo midInfo)
            : this()
        {
            SerialNumber = midInfo.serialNumber;
            Make = midInfo.make;
            RawHwInfo = midInfo.rawHwInfo;
            RawSwInfo = midInfo.rawSwInfo;
            if (midInfo.year != 0 && midInfo.month != 0 && midInfo.day != 0)
            {
                Date = new DateTime(2000 + midInfo.year % 100, midInfo.month, midInfo.day);
            }

            AddIfPresent(ModuleType.HW, midInfo.hwPartNumber, midInfo.hwIssue);
            AddIfPresent(ModuleType.MSW, midInfo.swPartNumber, midInfo.swIssue);
            AddIfPresent(ModuleType.DS1, midInfo.ds1PartNumber, midInfo.ds1Issue);
            AddIfPresent(ModuleType.DS2, midInfo.ds2PartNumber, midInfo.ds2Issue);
        }

        private void AddIfPresent(ModuleType moduleType, string partNumber, string issue)
        {
            if (!string.IsNullOrEmpty(partNumber))
            {
                Components.Add(moduleType, null, partNumber, issue);
            }
        }

        public IComponents Components { get; }

        public string SerialNumber { get; set; }

        public string Make { get; set; }

        public string RawHwInfo { get; set; }

        public string RawSwInfo { get; set; }

        public List<Exception> Exceptions { get; } = new List<Exception>();

        public DateTime Date { get; set; }
    }
}
