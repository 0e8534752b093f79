namespace BeldaRen.Model.ValueDescription
{
    /// <summary>
    /// Which DTC dataset each control unit uses (the local file "DTCsDataset.json"), e.g.
    /// {"ems": {"dtc": {"code": "dtc_ems_32"}}, "iecu": …, "acm": …}.
    /// </summary>
    public class ValueDescriptionData
    {
        public EcuDatasets ems { get; set; }
        public EcuDatasets iecu { get; set; }
        public EcuDatasets acm { get; set; }
    }

    public class EcuDatasets
    {
        public DatasetCode dtc { get; set; }
    }

    public class DatasetCode
    {
        public string code { get; set; }
    }
}
