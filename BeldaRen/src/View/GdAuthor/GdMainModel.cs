using System.Collections.Generic;
using BeldaRen.ViewModels;

namespace BeldaRen.Model.ServerModels
{
    /// <summary>
    /// Guided diagnostics of one fault code: the information page, the troubleshooting tree and
    /// its images. author, message and data come with the GD proxy's answers.
    /// </summary>
    public class GdMainModel
    {
        public GdInfo info { get; set; }
        public List<TreeClass> tree { get; set; }
        public List<GdImage> gd_image { get; set; }
        public string author { get; set; }
        public string message { get; set; }
        public string data { get; set; }
        public string vIN { get; set; }
        public int customer_id { get; set; }
        public string vCINumber { get; set; }
        public string created_timestamp { get; set; }
        public string vCIName { get; set; }
        public int standardModelId { get; set; }
        public List<SubModel> results { get; set; }
    }

    public class GdInfo
    {
        public string causes { get; set; }
        public string remedial_actions { get; set; }
        public string effects_on_vehicle { get; set; }
    }

    /// <summary>
    /// One step of the troubleshooting tree; TreeList holds the steps below it.
    /// </summary>
    public class TreeClass
    {
        public string TreeName { get; set; }
        public List<TreeClass> TreeList { get; set; }
    }

    public class GdImage
    {
        public string gdname { get; set; }
        public string gdimage { get; set; }
    }
}
