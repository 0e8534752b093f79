namespace BeldaRen.Model.FlashModel
{
    /// <summary>
    /// One flashing of a control unit as reported to the backend (job-card-session/{id}/flash-record/).
    /// </summary>
    public class FlashRecord
    {
        public int flash_duration { get; set; }
        public string status { get; set; }
        public string before_flash_sw_part_no { get; set; }
        public string after_flash_sw_part_no { get; set; }
        public string chassis_id { get; set; }
        public string ecu { get; set; }
        public string vehicle_model { get; set; }
        public string sub_model { get; set; }
        public string model_year { get; set; }
    }
}
