/*
 * Pieces of the job card check response. Deferred carries a uri, and NPHEADERJOB holds one under
 * __deferred. Datas describes one check item: its topic, type and description, its decisions, a
 * type_form with topic and description, image and global lists, entry and exit scripts, and an
 * active flag.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.ServerModels
{
    public class Deferred
    {
        public string uri { get; set; }
    }

    public class NPHEADERJOB
    {
        /// <summary>
        /// The property name must match the JSON key __deferred exactly for the uri to be read.
        /// </summary>
        public Deferred __deferred { get; set; }
    }

    public class Decisionss
    {
        public List<object> data { get; set; }
        public string type { get; set; }
    }

    public class TypeForms
    {
        public string topic { get; set; }
        public string description { get; set; }
    }

    public class Datas
    {
        public string id { get; set; }
        public string type { get; set; }
        public string topic { get; set; }
        public List<object> images { get; set; }
        public List<object> globals { get; set; }
        public Decisionss decisions { get; set; }
        public bool is_active { get; set; }
        public TypeForms type_form { get; set; }
        public string description { get; set; }
        public string exit_script { get; set; }
        public string entry_script { get; set; }
    }
}
