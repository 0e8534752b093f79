/*
 * The PID data sets as the server sends them (stored in Preferences "PidDatasets"): each data set
 * has a code and the live parameters it holds.
 */
using System.Collections.Generic;
using BeldaRen.Models;

namespace BeldaRen.Model.ServerModels
{
    public class PidModel
    {
        public List<PidDataset> results { get; set; }
    }

    public class PidDataset
    {
        public string code { get; set; }
        public List<Code> codes { get; set; }
    }
}
