/*
 * Reads text block files as lines ended by line feeds. Each line is split into tokens and handled
 * as a "[...]" section header, a "key = value" entry, an Intel HEX ":" record, a "#" comment, or
 * is skipped. The keywords it matches are rebuilt at run time by BuildKey. ApciCheckBlockEx only
 * reads a block into a PackageInfo, while CreatePatchBlock keeps a copy in the static
 * _myPatchBlock for PatchNumericParameter and PatchStringParameter to edit, for WritePatchBlockEx
 * to send and for ClearPatchBlock to drop. WriteBlockEx stores its WriteBlock in the static
 * _myWriteBlock, which the progress, statistics and failure getters query afterwards. Every entry
 * point first checks an Authorization flag and returns ErrorLicense when it is off.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.ApciWrapper.Communication;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.ApciWrapper.Swdl;

namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
    internal static class BlockHandler
    {
        /// <summary>
        /// Holds the most recent write started by WriteBlockEx. It is replaced on every call, and
        /// the progress, statistics and failure getters read it, so they report on the last write
        /// only. It is null until the first write, and then those getters return ErrorNotConnected.
        /// No locking appears in this class.
        /// </summary>
        private static WriteBlock _myWriteBlock;
        /// <summary>
        /// Holds the block loaded by CreatePatchBlock: a copy of its bytes, its length and the
        /// Eeprom object that the patch calls modify. A new CreatePatchBlock call or
        /// ClearPatchBlock replaces it. While it is null, the patch and patch-write calls return
        /// ErrorPatchOrClearNeeded.
        /// </summary>
        private static Patchblock _myPatchBlock;

        /// <summary>
        ///     Restores an obfuscated keyword by combining the seed text with the given mask.
        /// </summary>
        /// <param name="mask">Mask bytes, one per keyword character.</param>
        /// <returns>Keyword bytes.</returns>
        private static byte[] BuildKey(byte[] mask)
        {
            // The seed text is 37 characters long, so a mask longer than that makes source[index]
            // throw IndexOutOfRangeException. Each character is narrowed to one byte, which does
            // not change the characters of this seed.
            var source = "Exception #%u (no message available).".ToCharArray().Select(x => (byte)x).ToArray();
            var key = new byte[mask.Length];
            for (var index = 0; index < mask.Length; index++)
            {
                // Each output byte is the XOR of the seed byte and the mask byte at the same
                // position. The result therefore has the mask's length, and the seed bytes after
                // that length are never used.
                key[index] = (byte)(source[index] ^ mask[index]);
            }

            return key;
        }

        /// <summary>
        ///     WorkerThreadCheckBlockEx-sibling.
        /// </summary>
        /// <param name="blockData">Block byte array.</param>
        /// <param name="pBlockInfoStruct">Block information structure.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode ApciCheckBlockEx(byte[] blockData, out ApciDef.PackageInfo pBlockInfoStruct)
        {
            // The license check comes before anything else, so with the flag off the out value is
            // null rather than an empty PackageInfo.
            if (!Authorization.ENABLE_CHECK_BLOCK)
            {
                pBlockInfoStruct = null;
                return ApciDef.ReturnCode.ErrorLicense;
            }

            // Section names are compared against the first token of a header line. Key names are
            // compared against the first token of a "key = value" line. All comparisons go through
            // SequenceEqualIgnoreCase.
            byte[] section_info = BuildKey(new byte[] { 30, 63, 6, 11, 21, 6, 8, 3, 39, 78, 69, 74, 40 });
            byte[] key_version = BuildKey(new byte[] { 19, 29, 17, 22, 25, 27, 7 });
            byte[] section_msw = BuildKey(new byte[] { 30, 60, 48, 50, 51, 27, 7, 27, 11, 78, 87, 120 });
            byte[] key_diagnosticConnector = BuildKey(new byte[] { 8, 43, 52, 58, 52, 29, 8, 8, 0, 79, 80, 81, 28, 67, 107, 1, 1, 78,
                8, 6, 7, 28, 19, 55, 23, 79, 6, 4, 0, 4, 1, 0, 0, 0, 0 });
            byte[] section_baudrates = BuildKey(new byte[] { 30, 58, 2, 16, 20, 38, 8, 27, 11, 83, 126 });
            byte[] key_mid = BuildKey(new byte[] { 8, 49, 39 });
            byte[] key_ecuPartNumber = BuildKey(new byte[] { 0, 59, 54, 58, 32, 58 });
            byte[] key_mswPartNumber = BuildKey(new byte[] { 8, 43, 52, 58, 32, 58 });
            byte[] key_mswMaxMessageLength = BuildKey(new byte[] { 8, 43, 52, 58, 61, 21, 17, 34, 11, 83, 80, 68, 18, 69, 100, 11, 1, 71, 25, 13 });
            byte[] key_dst1PartNumber = BuildKey(new byte[] { 11, 29, 20, 58, 52, 39, 61, 48, 62, 110 });
            byte[] key_dswBaudrates = BuildKey(new byte[] { 1, 43, 52 });
            byte[] key_mswBaudrates = BuildKey(new byte[] { 8, 43, 52 });
            byte[] key_dstBaudrates = BuildKey(new byte[] { 1, 43, 55 });

            ApciDef.PackageInfo cPackageInfoStruct = new ApciDef.PackageInfo
            {
                mswIncluded = 0,
                diagnosticConnectorProgrammable = 0
            };
            // The out parameter is assigned the same object before parsing starts. When a baud
            // rate error returns early, the caller still gets every field that had been filled in
            // up to that line.
            pBlockInfoStruct = cPackageInfoStruct;

            // A space is one of the separators, so "key = 5" becomes the three tokens "key", "=",
            // "5". "key=5" stays a single token and is skipped by the three-token check below.
            char[] splitChars = { ' ', ',', '\t', '\r', '\0' };
            int index_start = 0;
            // Lines are found by scanning for line feed bytes (0x0a). Bytes after the last line
            // feed never form a line, so a final entry that lacks a trailing line feed is ignored.
            int index_end = Array.IndexOf(blockData, (byte)0x0a, index_start);
            // This is both the write index for the current line's tokens and the token count
            // afterwards. It must be reset to 0 before every move to the next line, or the next
            // line's tokens would be stored after the old ones.
            int token_arleadyRead = 0;
            // Selects which keys are accepted: 0 for the section_info section, 1 for the
            // section_baudrates section and -1 for any other section. Keys seen before the first
            // header or under an unknown section are ignored.
            int iActiveLocation = -1;

            // Every path through the body moves index_start past the current line feed and
            // searches again. The loop ends once no further line feed is found.
            while (index_end != -1)
            {
                // An empty line (two line feeds in a row) is skipped without building a token
                // array.
                if (index_start == index_end)
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(blockData, (byte)0x0a, index_start);
                    continue;
                }

                byte[] lineData = new byte[index_end - index_start];
                Array.Copy(blockData, index_start, lineData, 0, index_end - index_start);

                // A line containing only separators, for example "\r" before the line feed, gives
                // no tokens and is skipped below.
                string[] tokens = lineData.ToLatin1String().Split(splitChars, StringSplitOptions.RemoveEmptyEntries);

                if (!tokens.Any())
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(blockData, (byte)0x0a, index_start);
                    continue;
                }

                // The array is sized to at least 300 slots, so parameters[1] or parameters[2] on a
                // short line reads null instead of throwing. Code that reads them must still check
                // the token count first.
                byte[][] parameters = new byte[Math.Max(300, tokens.Length)][];

                foreach (string parameter in tokens)
                {
                    parameters[token_arleadyRead++] = parameter.ToCharArray().Select(x => (byte)x).ToArray();
                }

                // A line whose first token begins with 0x23 ('#') is a comment. Only the first
                // byte is tested, so "#x = 1" is skipped as a whole.
                if (parameters[0][0] == 0x23)
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(blockData, (byte)0x0a, index_start);
                    continue;
                }

                // A first token beginning with 0x5b ('[') is a section header. The whole token is
                // compared case-insensitively, so a header written with spaces inside the brackets
                // splits into several tokens and will not match.
                if (parameters[0][0] == 0x5b)
                {

                    if (parameters[0].SequenceEqualIgnoreCase(section_info))
                    {
                        iActiveLocation = 0;
                    }
                    else if (parameters[0].SequenceEqualIgnoreCase(section_baudrates))
                    {
                        iActiveLocation = 1;
                    }
                    else if (parameters[0].SequenceEqualIgnoreCase(section_msw))
                    {
                        iActiveLocation = -1;
                        // An MSW section only marks the package as containing MSW and sets the
                        // location to -1. Key lines inside that section are not read.
                        pBlockInfoStruct.mswIncluded = 1;
                    }
                    else
                    {
                        iActiveLocation = -1;
                    }

                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(blockData, (byte)0x0a, index_start);
                    continue;
                }

                // A value line needs at least three tokens, and the second must begin with 0x3d
                // ('='). The short-circuit keeps parameters[1] from being read when it is null.
                if (token_arleadyRead < 3 || parameters[1][0] != 0x3d)
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(blockData, (byte)0x0a, index_start);
                    continue;
                }

                switch (iActiveLocation)
                {
                    case 0:
                        if (parameters[0].SequenceEqualIgnoreCase(key_diagnosticConnector))
                        {
                            // TryParse writes 0 on failure, so an unparsable or out-of-range value
                            // such as "300" resets the field to 0. It also overwrites any earlier
                            // value for the same key.
                            byte.TryParse(parameters[2].ToLatin1String(), out pBlockInfoStruct.diagnosticConnectorProgrammable);
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_mswMaxMessageLength))
                        {
                            uint.TryParse(parameters[2].ToLatin1String(), out pBlockInfoStruct.mswMaxMessageLength);
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_version))
                        {
                            // Keeps at most the first 8 characters. For example, "1234567890"
                            // becomes "12345678", and shorter values are kept whole.
                            pBlockInfoStruct.version = parameters[2].ToLatin1String().Substring(0, Math.Min(8, parameters[2].ToLatin1String().Length));
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_mid))
                        {
                            byte.TryParse(parameters[2].ToLatin1String(), out pBlockInfoStruct.mid);
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_mswPartNumber))
                        {
                            // Leading zeros are removed, so "000123" becomes "123" and "000"
                            // becomes an empty string.
                            pBlockInfoStruct.mswPartNumber = parameters[2].ToLatin1String().TrimStart('0');
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_ecuPartNumber))
                        {
                            pBlockInfoStruct.ecuPartNumber = parameters[2].ToLatin1String().TrimStart('0');
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_dst1PartNumber))
                        {
                            pBlockInfoStruct.dst1PartNumber = parameters[2].ToLatin1String().TrimStart('0');
                        }
                        break;

                    case 1:
                        if (parameters[0].SequenceEqualIgnoreCase(key_dswBaudrates))
                        {
                            // Each matching line replaces the array with six zero slots. Values
                            // come from tokens 2 to 7, so for example "key = 9600 19200" fills
                            // slots 0 and 1 and leaves four zeros. Tokens past the sixth value are
                            // ignored.
                            pBlockInfoStruct.supportedDswBaudrates = new uint[6];
                            for (int i = 2; i < token_arleadyRead && i < 8; i++)
                            {
                                uint br;
                                if (uint.TryParse(parameters[i].ToLatin1String(), out br) && Communication.CBaudrate.IsValidBaudrate(br))
                                {
                                    pBlockInfoStruct.supportedDswBaudrates[i - 2] = br;
                                }
                                else
                                {
                                    // A single token that is not a number, or that
                                    // CBaudrate.IsValidBaudrate rejects, stops the whole check
                                    // with this error. The fields and slots already filled stay in
                                    // the out value.
                                    return ApciDef.ReturnCode.ErrorInvalidSwdlBlockBaudrate;
                                }
                            }
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_mswBaudrates))
                        {
                            pBlockInfoStruct.supportedMswBaudrates = new uint[6];
                            for (int i = 2; i < token_arleadyRead && i < 8; i++)
                            {
                                uint br;
                                if (uint.TryParse(parameters[i].ToLatin1String(), out br) && Communication.CBaudrate.IsValidBaudrate(br))
                                {
                                    pBlockInfoStruct.supportedMswBaudrates[i - 2] = br;
                                }
                                else
                                {
                                    return ApciDef.ReturnCode.ErrorInvalidSwdlBlockBaudrate;
                                }
                            }
                        }
                        else if (parameters[0].SequenceEqualIgnoreCase(key_dstBaudrates))
                        {
                            pBlockInfoStruct.supportedDstBaudrates = new uint[6];
                            for (int i = 2; i < token_arleadyRead && i < 8; i++)
                            {
                                uint br;
                                if (uint.TryParse(parameters[i].ToLatin1String(), out br) && Communication.CBaudrate.IsValidBaudrate(br))
                                {
                                    pBlockInfoStruct.supportedDstBaudrates[i - 2] = br;
                                }
                                else
                                {
                                    return ApciDef.ReturnCode.ErrorInvalidSwdlBlockBaudrate;
                                }
                            }
                        }
                        break;
                }

                // Resets the per-line state and finds the next line feed. This is the same step
                // each early continue performs.
                token_arleadyRead = 0;
                index_start = index_end + 1;
                index_end = Array.IndexOf(blockData, (byte)0x0a, index_start);
            }

            return ApciDef.ReturnCode.Ok;
        }

        /// <summary>
        ///     PatchBlockCreate-sibling.
        /// </summary>
        /// <param name="puchBlock">Pointer to a block.</param>
        /// <param name="lSize">Block size.</param>
        /// <param name="mswPartNumber">MSW part number.</param>
        /// <param name="dst1Partnumber">DST1 part number.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode CreatePatchBlock(byte[] puchBlock, int lSize, StringBuilder mswPartNumber, StringBuilder dst1Partnumber)
        {
            if (!Authorization.ENABLE_PATCH_PARAMETERS)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            // The size must be at least 1. Array.Copy below also needs puchBlock to hold at least
            // lSize bytes.
            if (puchBlock == null || lSize < 1)
            {
                return ApciDef.ReturnCode.ErrorInvalidArguments;
            }

            // Only one patch block exists at a time, and loading a new one discards the previous
            // one with all its patches.
            if (_myPatchBlock != null)
            {
                ClearPatchBlock();
            }

            // The copy has 10 extra zero bytes beyond lSize, but lBlockLength keeps the original
            // size. WritePatchBlockEx therefore passes only the first lSize bytes on.
            _myPatchBlock = new Patchblock
            {
                m_EEPROM = new Eeprom(),
                lBlockLength = lSize,
                puchBlock = new byte[lSize + 10]
            };

            // From this point _myPatchBlock is set, and a later step that returns an error sets
            // it back to null, so the patch calls need a new successful load.
            Array.Copy(puchBlock, _myPatchBlock.puchBlock, lSize);

            // These are built the same way as the keywords in ApciCheckBlockEx. The section_info
            // section and the two part number keys are shared with it.
            byte[] section_info = BuildKey(new byte[] { 30, 63, 6, 11, 21, 6, 8, 3, 39, 78, 69, 74, 40 });
            byte[] section_eeprom = BuildKey(new byte[] { 30, 57, 17, 0, 17, 61, 7, 9, 1, 108, 70, 83, 16, 76, 25, 51 });
            byte[] section_software = BuildKey(new byte[] { 30, 60, 48, 49, 51, 27, 7, 27, 11, 78, 87, 122, 68, 125 });
            byte[] section_dataset2 = BuildKey(new byte[] { 30, 60, 48, 49, 51, 27, 7, 27, 11, 78, 87, 122, 71, 125 });
            byte[] key_mswPartNumber = BuildKey(new byte[] { 8, 43, 52, 58, 32, 58 });
            byte[] key_dst1PartNumber = BuildKey(new byte[] { 11, 29, 20, 58, 52, 39, 61, 48, 62, 110 });
            byte[] key_ad_dst = BuildKey(new byte[] { 4, 10, 6, 4, 57, 16 });
            byte[] key_dc_dsw = BuildKey(new byte[] { 4, 10, 6, 4, 35, 0, 8, 29, 26, 97, 71, 65, 7, 69, 91, 29 });
            byte[] key_dc_msw = BuildKey(new byte[] { 4, 10, 6, 4, 53, 26, 13, 46, 10, 68, 81, 64, 6, 83 });

            char[] splitChars = {' ',',','\t','\r','\0'};
            var index_start = 0;
            var index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
            int token_arleadyRead = 0;
            int iActiveLocation = -1;
            // These buffers collect the EEPROM area settings across the whole block. ad_dst
            // entries are counted by n_dst, while dc_dsw and dc_msw are indexed by value position
            // within their latest line. The three arrays are paired by index when the areas are
            // added after the loop.
            byte[] ad_dst = new byte[128];
            ushort[] dc_dsw = new ushort[128];
            ushort[] dc_msw = new ushort[128];
            byte n_dst = 0;
            // These hold the byte offset of the first ":" line inside the software section and the
            // dataset2 section, or -1 if none was seen. They also serve to detect a section that
            // occurs twice.
            var offset_sw1 = -1;
            var offset_dt2 = -1;
            var swdlpartnumber = "";
            var dst1_swdl_partnumber = "";

            while (index_end != -1)
            {
                if (index_start == index_end)
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
                    continue;
                }

                byte[] chArray = new byte[index_end - index_start];
                Array.Copy(_myPatchBlock.puchBlock, index_start, chArray, 0, index_end - index_start);

                string[] tokens = chArray.ToLatin1String().Split(splitChars, StringSplitOptions.RemoveEmptyEntries);

                if (!tokens.Any())
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
                    continue;
                }

                byte[][] optionData = new byte[Math.Max(300, tokens.Length)][];

                foreach (string token in tokens)
                {
                    optionData[token_arleadyRead++] = token.ToCharArray().Select(x => (byte)x).ToArray();
                }

                byte[] data0 = optionData[0];

                if (data0[0] == 0x23)
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
                    continue;
                }

                // Lines starting with 0x3a (':') are Intel HEX records. Only the start of the
                // first record in section 1 or 2 is remembered, and records in any other section
                // are passed over.
                if (data0[0] == 0x3a)
                {
                    switch (iActiveLocation)
                    {
                        case 1:
                            if (offset_sw1 == -1)
                            {
                                offset_sw1 = index_start;
                            }
                            break;

                        case 2:
                            if (offset_dt2 == -1)
                            {
                                offset_dt2 = index_start;
                            }
                            break;
                    }

                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
                    continue;
                }

                if (data0[0] == 0x5b)
                {
                    if (data0.SequenceEqualIgnoreCase(section_eeprom))
                    {
                        iActiveLocation = 0;
                        // A new EEPROM section header restarts the ad_dst count. Only values from
                        // the last such section are used, but dc_dsw and dc_msw keep what earlier
                        // sections wrote.
                        n_dst = 0;
                    }
                    else
                    {
                        if (data0.SequenceEqualIgnoreCase(section_software))
                        {
                            // A second software header after records of the first one has been
                            // seen is rejected. A repeated header that comes before any record
                            // line is accepted.
                            if (offset_sw1 != -1)
                            {
                                _myPatchBlock = null;
                                return ApciDef.ReturnCode.ErrorPatchInputSoftware;
                            }

                            iActiveLocation = 1;
                        }
                        else
                        {
                            if (data0.SequenceEqualIgnoreCase(section_dataset2))
                            {
                                // The same rule applies to the dataset2 section: records must
                                // belong to a single occurrence of that section.
                                if (offset_dt2 != -1)
                                {
                                    _myPatchBlock = null;
                                    return ApciDef.ReturnCode.ErrorPatchInputData;
                                }

                                iActiveLocation = 2;
                            }
                            else
                            {
                                if (data0.SequenceEqualIgnoreCase(section_info))
                                {
                                    iActiveLocation = 3;
                                }
                                else
                                {
                                    iActiveLocation = -1;
                                }
                            }
                        }
                    }

                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
                    continue;
                }

                // Maps the first token to a key within the active section, and stays -1 for
                // unknown keys and for sections 1, 2 and -1. Lines with key -1 are skipped below.
                var keyIndex = -1;

                switch (iActiveLocation)
                {
                    case 0:
                        if (data0.SequenceEqualIgnoreCase(key_ad_dst))
                        {
                            keyIndex = 0;
                        }
                        else if (data0.SequenceEqualIgnoreCase(key_dc_dsw))
                        {
                            keyIndex = 1;
                        }
                        else if (data0.SequenceEqualIgnoreCase(key_dc_msw))
                        {
                            keyIndex = 2;
                        }
                        break;
                    case 3:
                        if (data0.SequenceEqualIgnoreCase(key_mswPartNumber))
                        {
                            keyIndex = 0;
                        }
                        else if (data0.SequenceEqualIgnoreCase(key_dst1PartNumber))
                        {
                            keyIndex = 1;
                        }
                        break;
                }

                // This is null when the line has only one token, which the test below checks
                // before reading its first byte.
                var tokenData = optionData[1];

                // The value must be introduced by a token starting with 0x3d ('='). In the EEPROM
                // section, "key =" with nothing after it passes here and then adds no values.
                if (keyIndex == -1 || tokenData == null || tokenData[0] != 0x3d)
                {
                    token_arleadyRead = 0;
                    index_start = index_end + 1;
                    index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
                    continue;
                }

                switch (iActiveLocation)
                {
                    case 0:
                    {
                        switch (keyIndex)
                        {
                            case 0:
                                // ad_dst values build up across lines until 128 in total. Further
                                // lines and values are dropped without an error.
                                if (n_dst >= 128)
                                {
                                    break;
                                }

                                for (var token_read = 2; token_read < token_arleadyRead; token_read++)
                                {
                                    // The values are parsed as decimal. A token that fails to
                                    // parse is skipped, so the next value moves into its slot, and
                                    // for example "key = 1 x 2" stores 1 and then 2.
                                    if (!ushort.TryParse(optionData[token_read].ToLatin1String(), out var result))
                                        continue;

                                    if (n_dst >= ad_dst.Length)
                                    {
                                        break;
                                    }

                                    // Only the low byte is kept. For example, 300 is stored as 300
                                    // & 255 = 44.
                                    ad_dst[n_dst] = (byte)(result & 255);
                                    n_dst++;
                                }
                                break;

                            case 1:
                                // A line with 128 or more values is ignored completely. Shorter
                                // lines write from index 0, so each line overwrites the earlier
                                // values at the same positions.
                                if (token_arleadyRead - 2 >= 128)
                                {
                                    break;
                                }

                                // The values are parsed as hexadecimal, so "1A2B" becomes 0x1A2B.
                                // A token that fails to parse leaves its slot as it was and does
                                // not shift the later values.
                                for (var token_read = 2; token_read < token_arleadyRead; token_read++)
                                {
                                    if (
                                        ushort.TryParse(optionData[token_read].ToLatin1String(),
                                            NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                                            out var result))
                                    {
                                        dc_dsw[token_read - 2] = (ushort)(result & 0xFFFF);
                                    }
                                }
                                break;

                            case 2:
                                // This follows the same rules as dc_dsw: hexadecimal values,
                                // written by position, with lines of 128 or more values ignored.
                                if (token_arleadyRead - 2 >= 0x80)
                                {
                                    break;
                                }

                                for (var token_read = 2; token_read < token_arleadyRead; token_read++)
                                {
                                    if (
                                        ushort.TryParse(optionData[token_read].ToLatin1String(),
                                            NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                                            out var result))
                                    {
                                        dc_msw[token_read - 2] = (ushort)(result & 0xFFFF);
                                    }
                                }
                                break;
                        }

                        break;
                    }
                    case 3:
                    {
                        // Part number lines need a value token. A repeated key keeps the last
                        // value, and leading zeros are removed only when the numbers are returned.
                        if (token_arleadyRead < 3)
                        {
                            break;
                        }

                        switch (keyIndex)
                        {
                            case 0:
                                swdlpartnumber = optionData[2].ToLatin1String();
                                break;
                            case 1:
                                dst1_swdl_partnumber = optionData[2].ToLatin1String();
                                break;
                        }

                        break;
                    }
                }

                token_arleadyRead = 0;
                index_start = index_end + 1;
                index_end = Array.IndexOf(_myPatchBlock.puchBlock, (byte)0x0a, index_start);
            }

            // Adds one EEPROM area for each collected ad_dst value, taking dc_dsw and dc_msw at
            // the same index. A position that no dc line filled passes 0. The first non-Ok result
            // stops the loop and is returned.
            for (var index = 0; index < n_dst; index++)
            {
                var returnCode = _myPatchBlock.m_EEPROM.AddArea(ad_dst[index], dc_dsw[index], dc_msw[index]);
                if (returnCode != ApciDef.ReturnCode.Ok)
                {
                    _myPatchBlock = null;
                    return returnCode;
                }
            }

            // The dataset is read from the block copy starting at the offset of the first dataset2
            // record line, or -1 when the block had none.
            var apciReturnCode = _myPatchBlock.m_EEPROM.ParseDataset2FromIntelHex(_myPatchBlock.puchBlock, offset_dt2);
            if(apciReturnCode != ApciDef.ReturnCode.Ok)
            {
                _myPatchBlock = null;
                return apciReturnCode;
            }

            // The numbers are appended only on full success, and the caller's builders are not
            // cleared first. A missing key appends nothing.
            mswPartNumber.Append(swdlpartnumber.TrimStart('0'));
            dst1Partnumber.Append(dst1_swdl_partnumber.TrimStart('0'));

            return ApciDef.ReturnCode.Ok;

        }

        /// <summary>
        ///     ClearPatchBlock-sibling.
        /// </summary>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode ClearPatchBlock()
        {
            // Succeeds whether or not a patch block was loaded, but still returns ErrorLicense
            // when the patch flag is off.
            if (!Authorization.ENABLE_PATCH_PARAMETERS)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            if (_myPatchBlock != null)
            {
                _myPatchBlock.m_EEPROM = null;
                _myPatchBlock = null;
            }

            return ApciDef.ReturnCode.Ok;
        }

        /// <summary>
        /// The checks run in a fixed order: license flag, then whether a patch block exists, then
        /// null arguments. The cast to object makes the null test a plain reference comparison that
        /// ignores any == operator the parameter type defines.
        /// </summary>
        private static ApciDef.ReturnCode ValidatePatchPreconditions(ApciDb.ParameterStruct pParameterStruct, object inputObject)
        {
            if (!Authorization.ENABLE_PATCH_PARAMETERS)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            if (_myPatchBlock == null)
            {
                return ApciDef.ReturnCode.ErrorPatchOrClearNeeded;
            }

            if ((object)pParameterStruct == null || inputObject == null)
            {
                return ApciDef.ReturnCode.ErrorInvalidArguments;
            }
            return ApciDef.ReturnCode.Ok;
        }

        /// <summary>
        ///     PatchNumericParameter-sibling.
        /// </summary>
        /// <param name="pParameterStruct">Pointer to parameter struct.</param>
        /// <param name="dValue">Numeric value.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode PatchNumericParameter(ApciDb.ParameterStruct pParameterStruct, double[] dValue)
        {
            var returnCode = ValidatePatchPreconditions(pParameterStruct, dValue);
            if (returnCode != ApciDef.ReturnCode.Ok)
            {
                return returnCode;
            }

            // Requires the parameter to be numeric and writable. Any error from the descramble
            // step is returned unchanged before the EEPROM is touched.
            returnCode = ParameterHandler.DescrambleAndValidate(pParameterStruct, out ApciDb.DescrambledParameterStruct pDescrParameterStruct, ParameterHandler.NumOrStr.Numeric, ParameterHandler.RwAccess.Write);
            if (returnCode != ApciDef.ReturnCode.Ok)
            {
                return returnCode;
            }

            // The length comes from CalculateDataLength on the original parameter struct, while
            // the bytes come from the descrambled one. The patch changes only the in-memory EEPROM
            // object and leaves the unit untouched until WritePatchBlockEx.
            var utBufferData = ParameterHandler.GetArrayFromValue(pDescrParameterStruct, dValue);
            var bDataSize = ParameterHandler.CalculateDataLength(pParameterStruct);
            return _myPatchBlock.m_EEPROM.PatchParameter(pDescrParameterStruct, utBufferData, bDataSize);
        }

        /// <summary>
        ///     PatchStringParameter-sibling.
        /// </summary>
        /// <param name="pParameterStruct">Pointer to parameter struct.</param>
        /// <param name="pszString">String value.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode PatchStringParameter(ApciDb.ParameterStruct pParameterStruct, StringBuilder pszString)
        {
            var returnCode = ValidatePatchPreconditions(pParameterStruct, pszString);
            if (returnCode != ApciDef.ReturnCode.Ok)
            {
                return returnCode;
            }

            returnCode = ParameterHandler.DescrambleAndValidate(pParameterStruct, out ApciDb.DescrambledParameterStruct pDescrParameterStruct, ParameterHandler.NumOrStr.String, ParameterHandler.RwAccess.Write);
            if (returnCode != ApciDef.ReturnCode.Ok)
            {
                return returnCode;
            }

            // The buffer has exactly the parameter's data size and starts zero-filled, so a
            // shorter string is padded with zeros. For example, size 8 and "ABC" give three text
            // bytes followed by five zeros. A string whose bytes are longer than bDataSize is
            // rejected with ErrorInvalidArguments.
            var expectedSizeData = new byte[pDescrParameterStruct.bDataSize];
            var stringBytes = pszString.ToLatin1ByteArray();
            if (stringBytes.Length > expectedSizeData.Length)
            {
                return ApciDef.ReturnCode.ErrorInvalidArguments;
            }
            stringBytes.CopyTo(expectedSizeData, 0);
            return _myPatchBlock.m_EEPROM.PatchParameter(pDescrParameterStruct, expectedSizeData, pDescrParameterStruct.bDataSize);
        }

        /// <summary>
        ///     WorkerThreadWriteBlockEx-sibling.
        /// </summary>
        /// <param name="myPort">Port instance.</param>
        /// <param name="myLogin">Login instance.</param>
        /// <param name="pComStruct">Communication structure.</param>
        /// <param name="fingerprint">Fingerprint structure.</param>
        /// <param name="maxBaudrate">Maximum baudrate to use.</param>
        /// <returns>Return code.</returns>
        public static ApciDef.ReturnCode WritePatchBlockEx(Port myPort, Login myLogin, ref ApciDef.ComProps pComStruct, ApciDef.Fingerprint fingerprint, uint maxBaudrate)
        {
            if (!Authorization.ENABLE_PATCH_PARAMETERS)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            if (_myPatchBlock == null)
            {
                return ApciDef.ReturnCode.ErrorPatchOrClearNeeded;
            }

            // Calls WriteDataset2ToIntelHex on the EEPROM object before the buffer is sent, so
            // patches applied since CreatePatchBlock are part of what WriteBlockEx receives.
            _myPatchBlock.m_EEPROM.WriteDataset2ToIntelHex();
            return WriteBlockEx(myPort, myLogin, _myPatchBlock.puchBlock, _myPatchBlock.lBlockLength, pComStruct, fingerprint, maxBaudrate);
        }

        /// <summary>
        /// Starts a write of the given block through a new WriteBlock and returns the result of its
        /// Parse call. The created object stays in _myWriteBlock for the progress and statistics
        /// getters.
        /// </summary>
        public static ApciDef.ReturnCode WriteBlockEx(Port myPort, Login myLogin, byte[] puchBlock, int lSize, ApciDef.ComProps pInComStruct, ApciDef.Fingerprint pFingerPrintStruct, uint ulMaxBaudrate)
        {
            // The port is checked before the license flag, so a null port gives ErrorInvalidHandle
            // even when writing is not licensed.
            if (myPort == null)
            {
                return ApciDef.ReturnCode.ErrorInvalidHandle;
            }

            if (!Authorization.ENABLE_WRITE_BLOCK_EX)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            // A block must be at least 100 bytes long, and a fingerprint is required.
            if ((puchBlock == null) || (lSize < 100) || (pFingerPrintStruct == null))
            {
                return ApciDef.ReturnCode.ErrorInvalidArguments;
            }

            var comStruct = pInComStruct;

            // Adds one to the retry count unless it is 0xFF, so for example 2 becomes 3 and 0xFF
            // is passed on as it is.
            if (comStruct.numberOfRetries != 0xFF)
            {
                comStruct.numberOfRetries++;
            }

            // Gives the writer its own buffer with 10 extra zero bytes. The caller's array is not
            // handed to WriteBlock, and later changes to it do not reach the write.
            var myBlock = new byte[lSize + 10];
            Array.Copy(puchBlock, myBlock, lSize);

            // Replaces any previous writer before parsing starts, so the getters report on this
            // write even if Parse returns an error.
            _myWriteBlock = new WriteBlock(myPort, myLogin, comStruct, pFingerPrintStruct, ulMaxBaudrate);
            return _myWriteBlock.Parse(myBlock, true);
        }

        /// <summary>
        ///     WorkerThreadWriteBlockFailureInfo-sibling.
        /// </summary>
        /// <param name="myPort">Port instance.</param>
        /// <param name="pStatsFailureStruct">Failure statistics structure.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode GetWriteBlockFailureInfo(Port myPort, out ApciDef.StatsFailureStruct pStatsFailureStruct)
        {
            // The out value is set to null first, so every error return leaves it null.
            pStatsFailureStruct = null;

            if (myPort == null)
            {
                return ApciDef.ReturnCode.ErrorInvalidHandle;
            }

            if (!Authorization.ENABLE_GET_WRITE_BLOCK_FAILUREINFO)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            // The port is only checked for null, and the details always come from the last
            // WriteBlock created, whichever port is passed in.
            if (_myWriteBlock != null)
            {
                return _myWriteBlock.GetFailureInfo(out pStatsFailureStruct);
            }

            return ApciDef.ReturnCode.ErrorNotConnected;
        }

        /// <summary>
        ///     WorkerThreadWriteBlockProgressEx-sibling.
        /// </summary>
        /// <param name="myPort">Port instance.</param>
        /// <param name="puchPercentWorkDone">Byte that will contain current progress procentage.</param>
        /// <param name="pulPerThousandWorkDone">uint that will contain current progress per thousand.</param>
        /// <param name="pProgressStruct">Progress structure.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode CheckWriteBlockProgressEx(Port myPort, out byte puchPercentWorkDone,
            out uint pulPerThousandWorkDone, out ApciDef.ProgressStruct pProgressStruct)
        {
            // All out values start at zero or as empty structures, so callers get defined values
            // on every error return.
            puchPercentWorkDone = 0;
            pulPerThousandWorkDone = 0;
            pProgressStruct = new ApciDef.ProgressStruct();

            if (myPort == null)
            {
                return ApciDef.ReturnCode.ErrorInvalidHandle;
            }

            if (!Authorization.ENABLE_CHECK_WRITE_BLOCK_PROGRESS_EX)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            // Reports on the last WriteBlock created, whichever port is passed in.
            // ErrorNotConnected means no write has been started yet.
            if (_myWriteBlock != null)
            {
                return _myWriteBlock.GetProgressEx(out puchPercentWorkDone, out pulPerThousandWorkDone, out pProgressStruct);
            }

            return ApciDef.ReturnCode.ErrorNotConnected;
        }

        /// <summary>
        ///     WorkerThreadWriteBlockStatistics-sibling.
        /// </summary>
        /// <param name="myPort">Port instance.</param>
        /// <param name="statsTotalStruct">Total statistics structure.</param>
        /// <param name="statsDswStruct">DSW statistics structure.</param>
        /// <param name="statsMswStruct">MSW statistics structure.</param>
        /// <param name="statsDstStruct">DST statistics structure.</param>
        /// <param name="cswCount">Number of CSW statistics entries.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode GetWriteBlockStatistics(Port myPort, out ApciDef.StatsTotalStruct statsTotalStruct, out ApciDef.StatsDswStruct statsDswStruct,
                                                                  out ApciDef.StatsMswStruct statsMswStruct, out ApciDef.StatsDstStruct statsDstStruct, out byte cswCount)
        {
            // Every out value is initialised before any check, so error returns give empty
            // statistics and a CSW count of 0.
            statsTotalStruct = new ApciDef.StatsTotalStruct();
            statsDswStruct = new ApciDef.StatsDswStruct();
            statsMswStruct = new ApciDef.StatsMswStruct();
            statsDstStruct = new ApciDef.StatsDstStruct();
            cswCount = 0;

            if (myPort == null)
            {
                return ApciDef.ReturnCode.ErrorInvalidHandle;
            }

            if (!Authorization.ENABLE_GET_WRITE_BLOCK_STATISTICS)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            if (_myWriteBlock != null)
            {
                // Forwards all five out values from the last WriteBlock. cswCount is returned
                // here, and per-entry CSW data comes from GetNextWriteBlockStatisticsCsw.
                return _myWriteBlock.GetStatistics(out statsTotalStruct, out statsDswStruct, out statsMswStruct, out statsDstStruct, out cswCount);
            }

            return ApciDef.ReturnCode.ErrorNotConnected;
        }

        /// <summary>
        ///     WorkerThreadWriteBlockStatisticsCSW-sibling.
        /// </summary>
        /// <param name="myPort">Port instance.</param>
        /// <param name="statsCswStruct">Csw statistics structure.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode GetNextWriteBlockStatisticsCsw(Port myPort, out ApciDef.StatsCswStruct statsCswStruct)
        {
            // This uses the same checks and the same license flag as GetWriteBlockStatistics, and
            // returns an empty structure on every error.
            statsCswStruct = new ApciDef.StatsCswStruct();

            if (myPort == null)
            {
                return ApciDef.ReturnCode.ErrorInvalidHandle;
            }

            if (!Authorization.ENABLE_GET_WRITE_BLOCK_STATISTICS)
            {
                return ApciDef.ReturnCode.ErrorLicense;
            }

            if (_myWriteBlock != null)
            {
                // Delegates to GetNextStatisticsCSW on the last WriteBlock created, so any
                // position it keeps between calls belongs to that object and is lost when
                // WriteBlockEx replaces it.
                return _myWriteBlock.GetNextStatisticsCSW(out statsCswStruct);
            }

            return ApciDef.ReturnCode.ErrorNotConnected;
        }

        /// <summary>
        ///     ClearBlock-sibling. The managed driver has no block clearing; the data is left as it
        ///     is.
        /// </summary>
        /// <param name="data">Block byte array.</param>
        /// <returns>Return code.</returns>
        internal static ApciDef.ReturnCode ClearBlock(byte[] data)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }
    }
}
