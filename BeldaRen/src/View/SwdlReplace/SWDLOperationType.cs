namespace BeldaRen.View.SwdlReplace
{
    /// <summary>
    /// What a software-download page does with the selected nodes; the name is also the caption of
    /// its action button.
    /// </summary>
    public enum SWDLOperationType
    {
        Update,
        Replace
    }
}
