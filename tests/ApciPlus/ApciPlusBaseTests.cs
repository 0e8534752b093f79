/*
 * Unit tests for the ApciPlus library, covering: RP1210 exception texts, big-endian byte helpers,
 * traffic logging to standard error, one page of the cache and the parameter cache, MID info
 * parsing, Intel HEX dataset queuing and the saved unexpected error. Internal types are reached by
 * reflection through their full names. Their out parameters travel in the argument array and are
 * read back from it after Invoke. The traffic test and the log test each undo their global change
 * in a finally block, redirecting Console.Error or setting the log mode, so it does not reach
 * other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.ApciWrapper.ApciDb;
using Torronix.ApciPlus.ApciWrapper.Cache;
using Torronix.ApciPlus.ApciWrapper.Swdl;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;
using Torronix.ApciPlus.Utilities;
using Xunit;

namespace BeldaRen.Tests.ApciPlus
{
    public class ApciPlusBaseTests
    {
        [Fact]
        public void Rp1210ReturnCodeBecomesItsExceptionText()
        {
            var coded = new Rp1210Exception(Rp1210Function.ClientConnect, (short)ErrorCodes.ErrDeviceInUse, null, "device busy");
            var problem = new Rp1210Exception(Rp1210Function.ClientConnect, null, "no port");

            // With a return code, the message names the function, the code's enum name with its
            // hex value, and the quoted text. Without one, it reads as a general error and
            // ErrorCode stays NO_ERROR.
            Assert.Equal("ClientConnect returned ErrDeviceInUse (0x0087) \"device busy\"", coded.Message);
            Assert.Equal("Error in ClientConnect: no port", problem.Message);
            Assert.Equal(ErrorCodes.NO_ERROR, problem.ErrorCode);
        }

        [Fact]
        public void BigEndianHelpersWriteAndReadTheSameValue()
        {
            var bytes = new List<byte>();
            // 0x0102030405 in five bytes, most significant first, gives 1, 2, 3, 4, 5.
            bytes.AddBytesToListBigEndian(0x0102030405UL, 5);

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, bytes.ToArray());
            Assert.Equal(0x0102030405UL, BitConverterEx.ToUInt64BigEndian(bytes.ToArray(), 0, 5));
            // With false, the first four bytes 1, 2, 3, 4 are read least significant first, giving
            // 0x04030201.
            Assert.Equal(0x04030201L, BitConverterEx.ToInt64(bytes.ToArray(), 0, 4, false));
            Assert.Equal(2, 0x1234UL.GetMinNumOfBytes());
        }

        [Fact]
        public void TrafficLogReachesTheApplicationLogger()
        {
            var captured = new StringWriter();
            var previous = Console.Error;
            // The error stream is captured so the traffic line can be checked. It is restored in
            // finally even if Traffic throws.
            Console.SetError(captured);
            try
            {
                new DoubleLog("15765-2").Both.Traffic(new Iso157652MessageSend(new AI(0xF1, 0x10, TAType.Physical), new byte[] { 0x22, 0xF1, 0x90 }));
            }
            finally
            {
                Console.SetError(previous);
            }

            Assert.Contains("15765-2", captured.ToString());
            // The capture is lower-cased first, so the payload 22 F1 90 matches in either case.
            Assert.Contains("22 f1 90", captured.ToString().ToLowerInvariant());
        }

        [Fact]
        public void FullCachePageIsAHitOnlyAfterItWasWritten()
        {
            var type = typeof(Rp1210Exception).Assembly.GetType("Torronix.ApciPlus.ApciWrapper.Cache.CacheDataSegment", true);
            var page = Activator.CreateInstance(type, true);
            // GetData's third argument is an out parameter, filled in the args array by Invoke.
            var getData = type.GetMethod("GetData");

            var empty = new object[] { 0x1200u, (ushort)256, null };
            // A new page gives no hit for a 256-byte read at 0x1200.
            Assert.False((bool)getData.Invoke(page, empty));

            var written = Enumerable.Range(0, 256).Select(i => (byte)i).ToList();
            type.GetMethod("AddData").Invoke(page, new object[] { 0x1200u, written });
            var full = new object[] { 0x1200u, (ushort)256, null };
            Assert.True((bool)getData.Invoke(page, full));
            Assert.Equal(written, (List<byte>)full[2]);
        }

        [Fact]
        public void ReadLengthsAreWholeStandardFramesBeforeAnyCacheSetting()
        {
            // A 4-byte RAM parameter; a standard frame carries 15 data bytes.
            var parameter = new DescrambledParameterStruct(new ParameterStruct { uchMIDNumber = 128, bAreaNumber = 0xFF, lAddress = 0x2000, bFormat = 0, bDataSize = 4 });
            var other = new DescrambledParameterStruct(new ParameterStruct { uchMIDNumber = 128, bAreaNumber = 0xFF, lAddress = 0x3000, bFormat = 0, bDataSize = 4 });
            var cache = new ParameterCache();

            // A 4-byte parameter still reports a 15-byte read length, one standard frame. The same
            // holds for another address after the first one was cached.
            Assert.False(cache.GetDataAndOrLength(parameter, out var uncachedLength, new byte[256]));
            cache.AddData(parameter, 15, new byte[15]);
            Assert.False(cache.GetDataAndOrLength(other, out var missedLength, new byte[256]));

            Assert.Equal(15, uncachedLength);
            Assert.Equal(15, missedLength);
        }

        [Fact]
        public void MidInfoRawTextStopsAtTheReplyLength()
        {
            var type = typeof(Rp1210Exception).Assembly.GetType("Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers.MidHandler", true);
            // Replies in 256-byte buffers: PID 234 "XYZ" and PID 243 from a unit of make ABCDE.
            var sw = new byte[256];
            new byte[] { 0x80, 0xEA, 3, (byte)'X', (byte)'Y', (byte)'Z' }.CopyTo(sw, 0);
            var hw = new byte[256];
            new byte[] { 0x80, 0xF3, 10, 1, (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'*', (byte)'1', (byte)'2', (byte)'3' }.CopyTo(hw, 0);

            // The lengths 6 and 13 bound parsing within the zero-filled 256-byte buffers. The
            // fifth argument receives the MidInfo.
            var args = new object[] { sw, (byte)6, hw, (byte)13, null };
            type.GetMethod("GetMidInfo").Invoke(null, args);
            var info = (Torronix.ApciPlus.ApciWrapper.ApciDef.MidInfo)args[4];

            // Within the ten bytes after the hardware reply's length byte, the make and the raw
            // hardware info lie on either side of '*'.
            Assert.Equal("ABCDE", info.make);
            Assert.Equal("123", info.rawHwInfo);
            Assert.Equal("XYZ", info.rawSwInfo);
        }

        [Fact]
        public void DatasetWithAStartAddressRecordIsQueuedForItsArea()
        {
            // One area with id 255 from 0x1000 to 0x10FF; the data record is preceded by a start linear address record.
            var settings = new WRITEBLOCKSTRUCT { uchMID = 128, uchMSW_MaxMessageLength = 21, uchNumberOfAreas = 1 };
            settings.uchAreaId[0] = 255;
            settings.ulAreaStartAdress[0] = 0x1000;
            settings.ulAreaEndAdress[0] = 0x10FF;
            var dataset = new Dataset(settings);
            uint numberOfData = 0;

            // The first record sets start linear address 0x1000. The second holds AA BB at offset
            // 0x1000. The third ends the file.
            foreach (var line in new[] { ":0400000500001000E7", ":02100000AABB89", ":00000001FF" })
            {
                Assert.Equal((byte)ApciDef.ReturnCode.APCIDLL_RESULT_OK, dataset.PutIntelhexLine(line, ref numberOfData));
            }

            Assert.Equal(2u, numberOfData);
            Assert.True(dataset.GetNextMessage(255, out var message));
            // After the six header bytes come the address 0x1000, high byte first, and then the
            // data bytes.
            Assert.Equal(new byte[] { 0x10, 0x00, 0xAA, 0xBB }, message.MessageData.Skip(6).Take(message.Length - 6).ToArray());
        }

        [Fact]
        public void SavedUnexpectedErrorIsHandedOutOnce()
        {
            using (var log = new Log())
            {
                log.SetLogMode(Log.APCI_LOG_UNEXPECTED_ERROR_SAVE, null);
                try
                {
                    // In save mode, the error is kept for one GetUnexpectedError call as the code
                    // text, a colon and the value in decimal (0x31 is 49). A second call finds
                    // none and returns RC_OTHERERROR.
                    log.InsertUnexpectedError("M2004 C0001", 0x31);

                    Assert.Equal(ApciDef.ReturnCode.RC_GOOD, log.GetUnexpectedError(out var text));
                    Assert.Equal("M2004 C0001:49", text);
                    Assert.Equal(ApciDef.ReturnCode.RC_OTHERERROR, log.GetUnexpectedError(out text));
                }
                finally
                {
                    // Setting the mode back to 0 keeps save mode from outliving this test.
                    log.SetLogMode(0, null);
                }
            }
        }
    }
}
