/*
 * Response shapes for fault code datasets from the web API. DtcServerModel maps string keys to
 * DatasetName values. DtcServerModel1 instead holds a single Dtcs member. The dataset classes
 * share the same eight fields, one row per code. They differ only in how user_id is typed, and
 * that decides which JSON values each class can read.
 */
using System;
using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    /// <summary>
    /// Web api response model.
    /// </summary>
    public class DtcServerModel
    {
        /// <summary>
        /// Values are DatasetName instances, which declare no properties of their own and only
        /// contain a nested type.
        /// </summary>
        public Dictionary<string, DatasetName> dtcs { get; set; }
    }

    public class DatasetName
    {
        public class RootObject
        {
            public List<DatasetName> Key { get; set; }
            /// <summary>
            /// Key starts as an empty list, so it is never null after construction. When JSON
            /// supplies Key, Newtonsoft.Json by default adds items into this existing list.
            /// </summary>
            public RootObject()
            {
                Key = new List<DatasetName>();
            }
        }
    }

    public class DatasetDetail
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        /// <summary>
        /// int? accepts a JSON null for user_id, and DTCDS0001 uses the same type.
        /// </summary>
        public int? user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }
    public class DtcServerModel1
    {
        public Dtcs dtcs { get; set; }
    }

    public class ABSESCDTCDataset
    {
        public string description { get; set; }
        /// <summary>
        /// modified and created are non-nullable DateTime, so every row must carry both timestamps
        /// to deserialize.
        /// </summary>
        public DateTime modified { get; set; }
        /// <summary>
        /// A plain int. With Newtonsoft.Json a JSON null here fails deserialization, unlike the
        /// int? in DatasetDetail. The AMT, BILHABSBSVI, DSMS and Delphi classes are typed the same
        /// way.
        /// </summary>
        public int user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class AMTDTCDataset
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        public int user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class BILHABSBSVI
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        public int user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class DSMSDTCDataSet
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        public int user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class DTCDelphiBS6
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        public int user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class DTCDS0001
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        public int? user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class DTCDS0002
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        /// <summary>
        /// dynamic is object at runtime, so user_id accepts null or any JSON value. Reading it
        /// needs a runtime type check. DTCDS0003 and DTCDS0004 match this.
        /// </summary>
        public dynamic user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class DTCDS0003
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        public dynamic user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

    public class DTCDS0004
    {
        public string description { get; set; }
        public DateTime modified { get; set; }
        public dynamic user_id { get; set; }
        public bool is_active { get; set; }
        public int id { get; set; }
        public int dataset_id { get; set; }
        public DateTime created { get; set; }
        public string code { get; set; }
    }

}
