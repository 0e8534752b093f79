using System.Threading.Tasks;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// Data created while offline (a job card made without the server), kept under a key.
    /// </summary>
    public interface ILocalData
    {
        Task<string> GetLocalData(string key);
        Task SaveLocalData(string key, string data);
    }
}
