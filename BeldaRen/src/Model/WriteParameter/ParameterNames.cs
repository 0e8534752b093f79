namespace BeldaRen.Model.WriteParameter
{
    /// <summary>
    /// Innermost metadata level of a parameter to be written.
    /// </summary>
    public class MetaData3
    {
        public string DataType { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// A parameter code of the EMS control unit with its name.
    /// </summary>
    public class EMS
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A parameter code of the IECU control unit with its name.
    /// </summary>
    public class IECU
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A parameter code of the TGW2 control unit with its name.
    /// </summary>
    public class TGW
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
