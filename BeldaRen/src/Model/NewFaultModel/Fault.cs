/*
 * Declares a public Fault class that holds no data.
 */
namespace BeldaRen.Model.NewFaultModel
{
    public class Fault
    {
    }
}
