namespace BeldaRen.View.BS6.TestRoutins
{
    /// <summary>
    /// One group of a grouped list: the key its items share and the items themselves.
    /// </summary>
    public class ListGrouping<TKey, TList>
    {
        public ListGrouping(TKey groupId, TList parameterList)
        {
            GroupID = groupId;
            ParameterList = parameterList;
        }

        public TKey GroupID { get; }

        public TList ParameterList { get; }
    }
}
