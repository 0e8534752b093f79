/*
 * Reading the logs that a VCE unit stores for other units (first and next logging MID, first and
 * next log data). The managed driver does not read VCE logs: the calls get no port to reach the
 * unit, so each answers ERR_FCT_NOT_SUPPORTED with nothing read (a count of 0, empty data).
 */
namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
    internal static class VceLogHandler
    {
        internal static ApciDef.ReturnCode VceGetFirstLogMid(ref ApciDef.VceMidStruct vceMidStr, ref ApciDef.ComProps pComStruct, ref byte puchCount)
        {
            puchCount = 0;
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        internal static ApciDef.ReturnCode VceGetNextLogMid(ref ApciDef.VceMidStruct vceMidStr)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        internal static ApciDef.ReturnCode VceGetFirstLogData(byte mid, ref ApciDef.ComProps pComStruct, uint ulArraySize,
                                                              ref ApciDef.VceLogXStruct pLogDataInfo, out byte[] puchLogData)
        {
            puchLogData = new byte[0];
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        internal static ApciDef.ReturnCode VceGetNextLogData(ref ApciDef.ComProps pComStruct, uint ulArraySize,
                                                             ref ApciDef.VceLogXStruct pLogDataInfo, out byte[] puchLogData)
        {
            puchLogData = new byte[0];
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }
    }
}
