/*
 * Holds one typed list per DTC data set; a set that is never assigned leaves its list null.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    /// <summary>
    /// The DTC data sets of oem/get-dtc/, one list per data set.
    /// </summary>
    public class Dtcs
    {
        /// <summary>
        /// Each property shares its element type's name, so the property (and its JSON key) and the
        /// type are renamed together.
        /// </summary>
        public List<ABSESCDTCDataset> ABSESCDTCDataset { get; set; }
        public List<AMTDTCDataset> AMTDTCDataset { get; set; }
        public List<BILHABSBSVI> BILHABSBSVI { get; set; }
        public List<DSMSDTCDataSet> DSMSDTCDataSet { get; set; }
        public List<DTCDelphiBS6> DTCDelphiBS6 { get; set; }
        public List<DTCDS0001> DTCDS0001 { get; set; }
        public List<DTCDS0002> DTCDS0002 { get; set; }
        public List<DTCDS0003> DTCDS0003 { get; set; }
        public List<DTCDS0004> DTCDS0004 { get; set; }
    }
}
