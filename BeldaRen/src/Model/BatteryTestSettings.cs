namespace BeldaRen.Model
{
    /// <summary>
    /// Battery voltages of the job card ("6V", "12V", "24V"), prefixed with an underscore.
    /// </summary>
    public enum BatteryVoltage
    {
        _6V,
        _12V,
        _24V
    }

    /// <summary>
    /// Battery positions of the job card ("In-Vehicle", "Out-Of-Vehicle") without the dashes.
    /// </summary>
    public enum BatteryPosition
    {
        InVehicle,
        OutOfVehicle
    }

    /// <summary>
    /// Battery types of the job card ("Ordinary Battery") without the spaces.
    /// </summary>
    public enum BatteryType
    {
        OrdinaryBattery
    }

    /// <summary>
    /// Rating standards of the job card.
    /// </summary>
    public enum TestStandard
    {
        CCA
    }
}
