namespace BeldaRen.Models
{
    /// <summary>
    /// A fault code frame of the in-vehicle network.
    /// </summary>
    public class FrameId
    {
    }

    /// <summary>
    /// A fault of the in-vehicle network as read.
    /// </summary>
    public class IVN_Result
    {
    }

    /// <summary>
    /// A fault code of a control unit as read.
    /// </summary>
    public class DtcResults
    {
    }

    /// <summary>
    /// A fault code of a control unit's list.
    /// </summary>
    public class DtcCode
    {
    }
}
