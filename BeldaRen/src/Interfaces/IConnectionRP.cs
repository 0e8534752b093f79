using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BeldaRen.Model;
using BeldaRen.Models;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// The dongle reached through the platform's RP1210 connection: finding dongles, connecting,
    /// setting the headers of an ECU, and reading or clearing its fault codes and live values.
    /// </summary>
    public interface IConnectionRP
    {
        Task<List<DongleModel>> get_device_list();
        Task<string> ConnectDevice(string ipAddress, string protocol);
        string GetEcuinformation(string ipAddress);
        Task<string> SetFlowcontrol(string txHeader, string rxHeader, string protocol);
        Task<string> SetMessageFilter(string txHeader, string rxHeader, string protocol);
        BlockCommunicationModel GetBlockCommunication(string ecu, bool isExtendedId, int index);
        Task<ReadDtcResponseModel> ReadDtc(string readDtcIndex, string txHeader, string rxHeader, string protocol);
        Task<string> ClearDtc(string clearDtcIndex, string txHeader, string rxHeader, string protocol);
        Task<ObservableCollection<ReadPidPresponseModel>> ReadPid(ObservableCollection<Code> pids, string txHeader, string rxHeader, string protocol);
    }
}
