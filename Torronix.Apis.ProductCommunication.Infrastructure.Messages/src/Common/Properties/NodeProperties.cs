namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties
{
    /// <summary>
    /// Indicates how much information should be read about each node.
    /// </summary>
    /// <remarks>
    /// The protocol adapters know four levels: <see cref="Unknown"/>, <see cref="Minimal"/>,
    /// <see cref="AllWithoutCaption"/> and <see cref="All"/>. The other members name one of these levels
    /// after what the caller needs from the nodes.
    /// </remarks>
    public enum NodeProperties
    {
        /// <summary>
        /// No level is given; the node reader uses its own default.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Only what identifies the node: name, address, chassis id and VIN.
        /// </summary>
        Minimal = 1,

        /// <summary>
        /// All node information except the captions, which need the online data source.
        /// </summary>
        AllWithoutCaption = 2,

        /// <summary>
        /// All node information including the captions from the online data source.
        /// </summary>
        All = 3,

        None = Unknown,

        NodeName = Minimal,
        NodeId = Minimal,
        Nodes = Minimal,
        BaseProperties = Minimal,
        EcuAvailabilities = Minimal,

        AllExceptCaptions = AllWithoutCaption,

        // Read before faults, parameters and routines, whose requests take only the nodes with a
        // main software part number.
        Identify = AllWithoutCaption,
        StartupNodes = AllWithoutCaption,
        BusType = AllWithoutCaption,
        ClientNodeAddress = AllWithoutCaption,
        Identification = AllWithoutCaption,
        IdentifyingHardwareSoftware = AllWithoutCaption,
        ComponentReadout = AllWithoutCaption,
        PartNumber = AllWithoutCaption,
        PartNumbers = AllWithoutCaption,
        SerialNumber = AllWithoutCaption,
        ExternalParameterProperties = AllWithoutCaption,
        InProgramming = AllWithoutCaption,
        FlashScreen = AllWithoutCaption,

        Extended = All,
        Base = All,
        Management = All,
        Partnumber = All,
        Specification = All,
        IncludeNodeInfo = All,
        AllReadOnly = All,
        AllAdministrativeSensorChoices = All
    }
}
