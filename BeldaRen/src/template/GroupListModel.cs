namespace BeldaRen.View.GdAuthor
{
    /// <summary>
    /// A group row of the guided-diagnostics lists; its name picks the row's layout.
    /// </summary>
    public class GroupListModel
    {
        public string group_name { get; set; }
    }
}
