namespace BeldaRen.Factory
{
    /// <summary>
    /// The partner account the app works under at the maker's services.
    /// </summary>
    public class Account
    {
        public Account(string accountId)
        {
            AccountId = accountId;
        }

        public string AccountId { get; }
    }
}
