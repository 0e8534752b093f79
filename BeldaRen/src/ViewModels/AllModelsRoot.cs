using System.Collections.Generic;

namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The vehicle models with their sub-models and control units (models/get-models/), kept in
    /// Preferences under "ModelList".
    /// </summary>
    public class AllModelsRoot
    {
        public List<AllModelResult> results { get; set; }
    }

    public class AllModelResult
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<SubModel> sub_models { get; set; }
        public string model_id { get; set; }
        public string sta_model_id { get; set; }
        public string vin { get; set; }
        public string vci { get; set; }
        public string customer_id { get; set; }
        public string created_timestamp { get; set; }
    }

    public class SubModel
    {
        public int id { get; set; }
        public List<Ecu> ecus { get; set; }
    }

    /// <summary>
    /// A control unit of a sub-model: its bus headers, protocol, the dongle function indexes of its
    /// services and its DTC and PID data sets.
    /// </summary>
    public class Ecu
    {
        public int id { get; set; }
        public string name { get; set; }
        public string tx_header { get; set; }
        public string rx_header { get; set; }
        public bool is_active { get; set; }
        public Protocol protocol { get; set; }
        public FnIndex read_dtc_fn_index { get; set; }
        public FnIndex clear_dtc_fn_index { get; set; }
        public FnIndex read_data_fn_index { get; set; }
        public FnIndex write_data_fn_index { get; set; }
        public FnIndex seedkeyalgo_fn_index { get; set; }
        public FnIndex ior_test_fn_index { get; set; }
        public List<Dataset> datasets { get; set; }
        public List<Dataset> pid_datasets { get; set; }
    }

    public class Protocol
    {
        public string name { get; set; }
    }

    public class FnIndex
    {
        public string value { get; set; }
    }

    public class Dataset
    {
        public string code { get; set; }
    }

    /// <summary>
    /// A vehicle model as the model pickers list it.
    /// </summary>
    public class ModelNameClass
    {
        public int id { get; set; }
        public string ModelName { get; set; }
        public int SubMadelId { get; set; }
    }

    /// <summary>
    /// Control units of one model (oem/get-models-dtc/, "models" keyed by model name).
    /// </summary>
    public class ModelListModel
    {
        public List<NaClass> NA_NA { get; set; }
    }

    /// <summary>
    /// A control unit with its function indexes flattened to values.
    /// </summary>
    public class NaClass
    {
        public int id { get; set; }
        public string name { get; set; }
        public string tx_header { get; set; }
        public string rx_header { get; set; }
        public string protocol { get; set; }
        public bool is_active { get; set; }
        public string read_dtc_fn_index { get; set; }
        public string clear_dtc_fn_index { get; set; }
        public string read_data_fn_index { get; set; }
        public string write_data_fn_index { get; set; }
        public string seedkeyalgo_fn_index { get; set; }
        public string ior_test_fn_index_id { get; set; }
        public List<string> dtc_datasets { get; set; }
        public List<string> pid_datasets { get; set; }
    }
}
