/*
 * RP1210 connection that forwards each call, with its client id, to the dynamically loaded RP1210
 * library, narrowing sizes to short. okToCallRead gates ClientDisconnect against ReadMessage:
 * disconnect closes it, and reads started meanwhile wait until the library call returns and the
 * gate reopens. Adapters reporting RP1210 version "c" get the C message factory. The hardware
 * status buffer size comes from the library's override or falls back to 18. Version and status
 * outputs are null when the library returns a nonzero code.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.GenericRp1210;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.Vocom2Rp1210Client
{
  public class VocomIIV3Rp1210Carrier : Rp1210Connection
  {
    private static DoubleLog log = new DoubleLog(typeof(VocomIIV3Rp1210Carrier));
    private readonly IRp1210DynamicLoader rp1210Dll;
    /// <summary>
    /// Starts open, so reads proceed until a disconnect closes it.
    /// </summary>
    private readonly ManualResetEvent okToCallRead = new ManualResetEvent(true);
    private int hardwareInfoSize = 18;

    internal VocomIIV3Rp1210Carrier(short clientId, VocomIIV3 rp1210Adapter, IRp1210DynamicLoader rp1210Dll) : base(clientId, rp1210Adapter)
    {
      Check.Require(log, rp1210Dll != null, nameof(rp1210Dll), $"There must be a DynamicLoadedDll to create an {nameof(VocomIIV3Rp1210Carrier)}.");
      this.rp1210Dll = rp1210Dll;
      if (rp1210Adapter.Rp1210Version.Equals("c"))
      {
        this.MessageFactory = new GenericRp1210CMessageFactory();
      }

      // Falls back to 18 only when the call chain yields null.
      hardwareInfoSize = rp1210Dll?.GetHardwareStatusLengthOverride() ?? 18;
    }

    public override short ClientDisconnect()
    {
      using (log.Private.DebugMethod())
      {
        // Reads that already passed the gate are not stopped; only new ReadMessage calls block.
        okToCallRead.Reset();
        short result = 0;

        Task.Delay(10).Wait();

        try
        {
          result = rp1210Dll.ClientDisconnect(clientId);
          if (result != 0)
          {
            log.Private.Warn($"Client disconnect closed with {result}");
          }
        }
        catch (Exception e)
        {
          log.Private.Error(e);
          throw;
        }
        finally
        {
          // Reopens the gate even when the library throws; the exception is logged and rethrown.
          okToCallRead.Set();
        }

        return result;
      }
    }

    public override short SendMessage(byte[] clientMessage, int messageSize, short blockOnSend)
    {
      using (log.Private.DebugMethod())
      {
        // messageSize is narrowed to short, so values above 32767 wrap.
        return rp1210Dll.SendMessage(clientId, clientMessage, (short)messageSize, 0, blockOnSend);
      }
    }


    public override int ReadMessage(byte[] apiMessage, int bufferSize, short blockOnRead)
    {
      using (log.Private.DebugMethod())
      {
        // Waits with no timeout while a ClientDisconnect is in progress.
        okToCallRead.WaitOne();
        return rp1210Dll.ReadMessage(clientId, apiMessage, (short)bufferSize, blockOnRead);
      }
    }

    public override short ReadDetailedVersion(out string apiVersionInfo, out string dllVersionInfo,
      out string fwVersionInfo)
    {
      // Each output buffer is created with capacity 17.
      var apiVersion = new StringBuilder(17);
      var dllVersion = new StringBuilder(17);
      var fwVersion = new StringBuilder(17);

      var rc = rp1210Dll.ReadDetailedVersion(ClientId, apiVersion, dllVersion, fwVersion);

      if (rc == 0)
      {
        apiVersionInfo = apiVersion.ToString();
        dllVersionInfo = dllVersion.ToString();
        fwVersionInfo = fwVersion.ToString();
        return rc;
      }

      apiVersionInfo = null;
      dllVersionInfo = null;
      fwVersionInfo = null;
      return rc;
    }

    public override short GetHardwareStatus(out byte[] clientInfo, short blockOnRequest)
    {
      // A fresh buffer per call, handed to the caller only on success.
      var info = new byte[hardwareInfoSize];
      var rc = rp1210Dll.GetHardwareStatus(clientId, info, (short)hardwareInfoSize, blockOnRequest);
      if (rc == 0)
      {
        clientInfo = info;
        return rc;
      }

      clientInfo = null;
      return rc;
    }

    public override short SendCommand(short commandNumber, byte[] clientCommand, short messageSize)
    {
      // Casts commandNumber to Command only for the log text; the raw number goes to the library.
      log.Private.DebugDebug($"Send command:{(Command)commandNumber}, data:{new Torronix.ApciPlus.Utilities.FormattedArray<byte>(clientCommand)}");
      return rp1210Dll.SendCommand(commandNumber, clientId, clientCommand, messageSize);
    }

    public override short GetLastErrorMsg(short errorCode, out int subErrorCode, out string description)
    {
      var stringBuilder = new StringBuilder(160);
      var ret = rp1210Dll.GetLastErrorMsg(errorCode, out subErrorCode, stringBuilder, clientId);
      // description is filled from the buffer whatever ret is.
      description = stringBuilder.ToString();
      return ret;
    }
  }
}
