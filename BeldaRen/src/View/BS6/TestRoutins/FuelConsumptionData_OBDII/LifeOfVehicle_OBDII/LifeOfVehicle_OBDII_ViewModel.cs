namespace BeldaRen.ViewModels.BS6.TestRoutinesData_OBDII.LifeOfVehicle_OBDII
{
    /// <summary>
    /// Binding context of the life-of-vehicle (OBD-II) page when it is built without a vehicle.
    /// </summary>
    public class LifeOfVehicle_OBDII_ViewModel : BaseViewModel
    {
    }
}
