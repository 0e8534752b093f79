/*
 * The job card check response, whose whole content sits under d.
 */
namespace BeldaRen.Model.ServerModels
{
    public class CheckJobCardModel
    {
        public D d { get; set; }
    }

    
}
