/*
 * Holds one vehicle model name and is declared in the ServerModels namespace.
 */
namespace BeldaRen.Model.ServerModels
{
    public class VehiclePopModel
    {
        public string ModelName { get; set; }
    }
}
