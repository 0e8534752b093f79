/*
 * Static properties keep one job card's date, id, model and status shared across the whole app,
 * and each write overwrites the previous value.
 */
namespace BeldaRen.Model.LocalJobCardM
{
    public static class LocalJobCardModel
    {
        public static string date { get; set; }
        public static string valretra_id { get; set; }
        public static string model { get; set; }
        public static string status { get; set; }
    }
}
