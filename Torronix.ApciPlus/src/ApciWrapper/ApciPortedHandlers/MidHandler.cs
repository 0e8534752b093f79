/*
 * Finds the control units on the J1587 link and decodes their identification replies into
 * ApciDef.MidInfo records. GetFirstMidExcl broadcasts a PID 243 request and can first listen to
 * learn which MIDs are present. It then asks each unit that answers PID 243 for PID 234 and keeps
 * both raw replies. GetMidInfo cuts each reply pair into make, architecture, part numbers, issues,
 * serial number and date, using the '*' and ':' field helpers. The results live in the static
 * MyMidList and _myMidListPointer, so GetNextMid only reads what the last scan stored.
 */
using System;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.ApciWrapper.Communication;

// ReSharper disable InlineOutVariableDeclaration
namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
	/// <summary>
	/// Utility class which can be called for Communication Module Identification (MID) handling.<p>
	/// The MID is an 8 bit number describing a unit/sub-system. The MID is set to 0XAC (172 decimal) for the requests sent by the tool.<p>
	/// This static class has methods which can be called for scanning the communication link for all available MIDs or for using a specific MID.<p>
	/// The architecture is returned in the MidInfo.architecture variable (can be 0 or 1).
	/// </summary>
	internal static class MidHandler
	{
		/// <summary>
		/// List containing the actual static list of detected Mids.
		/// </summary>
		private static readonly ApciDef.MidInfo[] MyMidList = new ApciDef.MidInfo[50];

		/// <summary>
		/// The indicator is for used for list of Mids.
		/// </summary>
		private static byte _myMidListPointer;

		/// <summary>
		/// Architecture which is decided to be TORRONIX or other undetermined device, which is also default.
		/// </summary>
		internal const byte APCI_ARCHITECTURE_UNKNOWN = 0;

		/// <summary>
		/// Architecture which states that the device have Torronix architecture of the wanted VCS 3 type.
		/// </summary>
		internal const byte APCI_ARCHITECTURE_VTC_J1587 = 1;

		/// <summary>
		/// Use this method to scan the J1587 link for all MID ECUs and to retrieve the first of them from the internal buffer.
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="myLog">Communication log for diagnostic</param>
		/// <param name="comProps">Specifies how the communication should be done: number of retries, sending timeout and receive timeout.</param>
		/// <param name="ecuDetectionTimeout">Time in milliseconds to listen for answers to the broadcast PID 243 request. No listening is done if set to 0.</param>
		/// <param name="pid243Timeout">Time in milliseconds to wait for PID 243 answers before the missing MIDs are requested again.</param>
		/// <param name="midInfo">APCI internal MidInfo struct holding information about the first MID ECU in the APCI internal buffer of stored MIDs. The information stored for a MID in the APCI internal list is VCS architecture, MID number, make, hardware part number, hardware part issue number, serial number, year, month and day for production.</param>
		/// <param name="noOfMIDsToExclude">Specifies number of Mids to exclude.</param>
		/// <param name="MIDsToExclude">Specifies the Mids what should be excluded.</param>
		/// <param name="count">Number of MID ECUs in APCI internal buffer of all MID stored ECUs on the J1587 link.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		/// <remarks>Two requests are sent on the J1587 link for each MID detected.<p>
		/// NOTE: In APCI internal list a maximum of 50 MIDs will be stored.
		/// </remarks>
		internal static ApciDef.ReturnCode GetFirstMidExcl(Port myPort, Log myLog, ApciDef.ComProps comProps, uint ecuDetectionTimeout, uint pid243Timeout, out ApciDef.MidInfo midInfo, uint noOfMIDsToExclude, uint[] MIDsToExclude, out int count)
		{
			// Indexed by the sender MID taken from Message[0], so 256 entries cover every byte
			// value; a MID marked here was seen on the link and becomes a target of the directed
			// PID 243 re-requests.
			var midDetected = new bool[256];

			// Per-device reply buffers share the index myNoOfDetectedDevices: mySwMessage holds
			// each unit's PID 243 reply and myHwMessage its PID 234 reply. Both are sized 50 like
			// MyMidList.
			var mySwMessage = new byte[50][];
			var mySwMessageLength = new byte[50];

			var myHwMessage = new byte[50][];
			var myHwMessageLength = new byte[50];

			int myMessageItem;
			byte myMailBoxNumber;

			ApciDef.ReturnCode outCode;
			J1587SendMessage pSendBuffer;
			J1587ReceiveMessage pRecvBuffer;

			ApciDef.ComProps myComProps;
			ApciDef.ComProps pInComData = comProps;

			// Marks MIDs whose PID 243 reply is already stored, so repeated replies from them are
			// dropped and they are left out of re-request rounds.
			var hwmidDetected = new bool[256];
			// Holds the result of the last semaphore wait and is also the value logged when an
			// exception ends the scan.
			var detected243 = false;

			// Every early return sets count to 0 and midInfo to null, so the out values are always
			// defined.
			if (myPort == null)
			{
				count = 0;
				midInfo = null;
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_GET_FIRST_MID)
			{
				count = 0;
				midInfo = null;
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// only increment retry counter if it is not set to infinity
			if (pInComData.numberOfRetries != 255)
			{
				// A byte increment would wrap 255 to 0 and leave the send loops below with no
				// attempt at all; any other value gains one attempt, so numberOfRetries 0 still
				// sends once.
				pInComData.numberOfRetries++;
			}

			myComProps = pInComData;

			for (myMessageItem = 0; myMessageItem < 256; myMessageItem++)
			{
				midDetected[myMessageItem] = false;
				hwmidDetected[myMessageItem] = false;
			}

			// Optional listening phase. With ecuDetectionTimeout 0 nothing is pre-marked, and
			// re-request rounds can then only reach MIDs that sent something in the second phase.
			if (ecuDetectionTimeout > 0)
			{
				bool bSwFound;
				uint i;

				// create output mailbox for 856 messages
				myPort.MailboxCreate(null, 6000, true, out myMailBoxNumber);
				// The mailbox has no semaphore and no filters, and its count is set to 6000 before
				// the broadcast. After the listen window the count is set to 0 and the queued
				// messages are drained.
				myPort.MailBoxClearFilters(myMailBoxNumber);
				myPort.MailboxSetCount(myMailBoxNumber, 6000);

				// Broadcast PID 243 request from the tool MID 0xAC. It is sent with mailbox 255
				// and no wanted answers; the replies are read from the mailbox created above.
				pSendBuffer = new J1587SendMessage(new byte[] { 0xAC, 0x00, 0xF3 }, 1)
				{
					MailboxNumber = 255,
					NumberOfWantedAnswers = 0
				};

				outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
				// Only APCI_ERR_PENDING repeats the send. Any other result ends the loop, and
				// anything but APCI_OK aborts the scan after the mailbox is deleted.
				for (byte retry = myComProps.numberOfRetries; outCode == ApciDef.ReturnCode.APCI_ERR_PENDING && retry > 0; retry--)
				{
					myPort.SetSendTimeout(pSendBuffer, myComProps.sendTimeout);
					outCode = myPort.SendMessage(pSendBuffer);
				}

				if (outCode != ApciDef.ReturnCode.APCI_OK)
				{
					myPort.MailBoxDelete(myMailBoxNumber);
					count = 0;
					midInfo = null;
					return outCode;
				}

				// The calling thread blocks for the whole window. Every message collected in it
				// counts below, not only PID 243 replies.
				Thread.Sleep((int)ecuDetectionTimeout);

				myPort.MailboxSetCount(myMailBoxNumber, 0);

				outCode = (ApciDef.ReturnCode)myPort.MailboxGetNextMessage(myMailBoxNumber, out pRecvBuffer);
				while (outCode == ApciDef.ReturnCode.APCI_OK)
				{
					bSwFound = true;
					// A message counts only when CsOk is nonzero and the tool MID 0xAC did not
					// send it. Excluded MIDs are found by a linear search of the first
					// noOfMIDsToExclude entries of MIDsToExclude, so that array must be at least
					// that long.
					if (pRecvBuffer.CsOk != 0 && pRecvBuffer.Message[0] != 0xAC)
					{
						for (i = 0; i < noOfMIDsToExclude; i++)
						{
							if (pRecvBuffer.Message[0] == MIDsToExclude[i])
							{
								bSwFound = false;
							}
						}

						if (bSwFound)
						{
							midDetected[pRecvBuffer.Message[0]] = true;
						}
					}

					outCode = (ApciDef.ReturnCode)myPort.MailboxGetNextMessage(myMailBoxNumber, out pRecvBuffer);
				}

				myPort.MailBoxDelete(myMailBoxNumber);
			}

			for (myMessageItem = 0; myMessageItem < 50; myMessageItem++)
			{
				myHwMessageLength[myMessageItem] = 0;
				mySwMessageLength[myMessageItem] = 0;
			}

			// Number of stored reply pairs and also the next free index in the buffers and in
			// MyMidList.
			byte myNoOfDetectedDevices = 0;

			// The semaphore is handed to the mailbox and waited on below; each successful Wait is
			// followed by taking one message. Its maximum of 3000 matches the mailbox size and the
			// number of wanted answers.
			using (SemaphoreSlim canceller = new SemaphoreSlim(0, 3000))
			{
				myPort.MailboxCreate(canceller, 3000, false, out myMailBoxNumber);
				myPort.MailBoxClearFilters(myMailBoxNumber);

				// Every filter slot carries 0x270F; the broadcast below names this mailbox and
				// asks for up to 3000 answers.
				MailboxFilter myFilter = new MailboxFilter(0x270F, 0x270F, 0x270F, 0x270F, 0x270F);
				myPort.MailBoxAddFilter(myMailBoxNumber, myFilter);

				pSendBuffer = new J1587SendMessage(new byte[] { 0xAC, 0x00, 0xF3 }, 1)
				{
					MailboxNumber = myMailBoxNumber,
					NumberOfWantedAnswers = 3000
				};

				outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
				uint pid243TimeStampBase;
				for (byte retry = myComProps.numberOfRetries; outCode == ApciDef.ReturnCode.APCI_ERR_PENDING && retry > 0; retry--)
				{
					myPort.SetSendTimeout(pSendBuffer, myComProps.sendTimeout);
					outCode = myPort.SendMessage(pSendBuffer);
				}

				if (outCode != ApciDef.ReturnCode.APCI_OK)
				{
					myPort.MailBoxDelete(myMailBoxNumber);
					canceller.Dispose();
					count = 0;
					midInfo = null;
					return outCode;
				}

				// The deadline is the system time plus pid243Timeout ms and is refreshed after
				// each re-request round and each stored device. calculateTimeout_counter limits
				// the rounds to the adjusted retry count: numberOfRetries 2 allows 3 rounds.
				myPort.APCIGetSystemTime(out pid243TimeStampBase);
				uint pid243Timeout_ms = pid243TimeStampBase + pid243Timeout;
				byte calculateTimeout_counter = myComProps.numberOfRetries;
				bool exitLoop = false;
				while (!exitLoop)
				{
					myPort.APCIGetSystemTime(out uint currentTimestamp);
					// When the deadline passes, the scan ends if no rounds remain or no marked MID
					// still lacks a PID 243 reply. Otherwise each such MID is asked directly.
					if (currentTimestamp >= pid243Timeout_ms)
					{
						if (calculateTimeout_counter == 0)
						{
							exitLoop = true;
							continue;
						}

						bool existRidedOfPid = false;
						for (ushort usI = 0; usI < 256; usI++)
						{
							if (!hwmidDetected[usI] && midDetected[usI] == true)
							{
								// Directed PID 243 request to one MID. It has no mailbox of its
								// own; answers are only read from the broadcast mailbox in the
								// receive branch below.
								pSendBuffer = new J1587SendMessage(new byte[] { 0xAC, 0x80, 0xF3, (byte)usI }, 1)
								{
									MailboxNumber = 255,
									NumberOfWantedAnswers = 0
								};

								outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
								for (byte retry = myComProps.numberOfRetries; outCode == ApciDef.ReturnCode.APCI_ERR_PENDING && retry > 0; retry--)
								{
									myPort.SetSendTimeout(pSendBuffer, myComProps.sendTimeout);
									outCode = myPort.SendMessage(pSendBuffer);
								}

								if (outCode != ApciDef.ReturnCode.APCI_OK)
								{
									myPort.MailBoxDelete(myMailBoxNumber);
									canceller.Dispose();
									count = 0;
									midInfo = null;
									return outCode;
								}

								existRidedOfPid = true;
							}
						}

						if (!existRidedOfPid)
						{
							exitLoop = true;
							continue;
						}

						// A new round restarts the deadline from the current time.
						myPort.APCIGetSystemTime(out pid243TimeStampBase);
						pid243Timeout_ms = pid243TimeStampBase + pid243Timeout;
						calculateTimeout_counter--;
					}

					try
					{
						// Wait gives false after pid243Timeout ms without a signal, and the loop
						// returns to the deadline check.
						detected243 = canceller.Wait((int)pid243Timeout);

						if (!detected243)
						{
							continue;
						}

						// A signalled semaphore with no readable message is logged with outCode
						// and ends the scan as an unexpected error.
						if ((outCode = (ApciDef.ReturnCode)myPort.MailboxGetNextMessage(myMailBoxNumber, out J1587ReceiveMessage recMessage)) == ApciDef.ReturnCode.APCI_OK)
						{
							// Messages from MIDs already stored, from the tool itself or from
							// excluded MIDs are dropped. Any other sender is marked in
							// midDetected, even when the message is not a PID 243 reply, and so is
							// re-requested in a later round.
							if (hwmidDetected[recMessage.Message[0]])
							{
								continue;
							}

							if (recMessage.Message[0] == 0xAC)
							{
								continue;
							}

							bool bOk = true;
							for (uint i = 0; i < noOfMIDsToExclude; i++)
							{
								if (recMessage.Message[0] == MIDsToExclude[i])
								{
									bOk = false;
								}
							}

							if (!bOk)
							{
								continue;
							}

							midDetected[recMessage.Message[0]] = true;

							// Only a PID 243 reply creates a device entry. The reply is copied
							// into mySwMessage and the MID is marked so later duplicates are
							// ignored.
							if (recMessage.Message[1] != 0xF3)
							{
								continue;
							}

							hwmidDetected[recMessage.Message[0]] = true;
							mySwMessage[myNoOfDetectedDevices] = new byte[recMessage.Length];
							Array.Copy(recMessage.Message, mySwMessage[myNoOfDetectedDevices], recMessage.Length);
							mySwMessageLength[myNoOfDetectedDevices] = recMessage.Length;

							// PID 234 is then asked directly from that MID, with a filter on the
							// MID and PID 234, retrying on pending or no answer.
							myFilter = new MailboxFilter(recMessage.Message[0], 0xEA, 0x270F, 0x270F, 0x270F);

							pSendBuffer = new J1587SendMessage(new byte[] { 0xAC, 0x80, 0xEA, recMessage.Message[0] }, 1);

							ApciDef.ReturnCode eOutput = ApciDef.ReturnCode.APCI_ERR_PENDING;
							for (byte retry = myComProps.numberOfRetries; (eOutput == ApciDef.ReturnCode.APCI_ERR_PENDING || eOutput == ApciDef.ReturnCode.APCI_ERR_NO_ANSWER) && retry > 0; retry--)
							{
								eOutput = myPort.SendReceive(pSendBuffer, myComProps.sendTimeout, myFilter, myComProps.receiveTimeout, out recMessage);
							}

							// An APCI_OK PID 234 reply is stored and falls through to the
							// NO_ANSWER case. A unit that never answers PID 234 is still counted,
							// with an empty PID 234 buffer. Any other result, or a reply with
							// another PID, ends the whole scan.
							switch (eOutput)
							{
								case ApciDef.ReturnCode.APCI_OK:
									{
										if (recMessage.Message[1] == 0xEA)
										{
											myHwMessage[myNoOfDetectedDevices] = new byte[recMessage.Length];
											Array.Copy(recMessage.Message, myHwMessage[myNoOfDetectedDevices], recMessage.Length);
											myHwMessageLength[myNoOfDetectedDevices] = recMessage.Length;
										}
										else
										{
											myPort.MailBoxDelete(myMailBoxNumber);
											canceller.Dispose();
											myLog.InsertUnexpectedError("M2003 C0001", recMessage.Message[1]);
											count = 0;
											midInfo = null;
											return ApciDef.ReturnCode.APCI_INFO_UNEXPECTED_ERROR;
										}

										goto case ApciDef.ReturnCode.APCI_ERR_NO_ANSWER;
									}

								default:
									myPort.MailBoxDelete(myMailBoxNumber);
									canceller.Dispose();

									count = 0;
									midInfo = null;
									return eOutput;

								case ApciDef.ReturnCode.APCI_ERR_NO_ANSWER:
									myNoOfDetectedDevices++;
									// At 50 stored devices the scan stops, because the buffers and
									// MyMidList hold no more.
									if (myNoOfDetectedDevices >= MyMidList.Length)
									{
										exitLoop = true;
										break;
									}

									// Each stored device restarts the deadline. Once as many
									// devices are stored as MIDs are marked, a timeout above 1000
									// ms is cut to 1000 ms for the rest of the scan. For example,
									// pid243Timeout 5000 with 3 marked MIDs drops to 1000 after
									// the third device.
									myPort.APCIGetSystemTime(out pid243TimeStampBase);

									if (pid243Timeout > 1000)
									{
										int detectedNbr = midDetected.Count(b => b);
										if (myNoOfDetectedDevices >= detectedNbr)
										{
											pid243Timeout = 1000;
										}
									}

									pid243Timeout_ms = pid243TimeStampBase + pid243Timeout;
									break;
							}
						}
						else
						{
							myPort.MailBoxDelete(myMailBoxNumber);
							canceller.Dispose();
							myLog.InsertUnexpectedError("M2003 C0002", (uint)outCode);
							count = 0;
							midInfo = null;
							return ApciDef.ReturnCode.APCI_INFO_UNEXPECTED_ERROR;
						}
					}
					catch (Exception)
					{
						// Any exception in the receive step aborts the scan and logs detected243
						// as 0 or 1.
						myPort.MailBoxDelete(myMailBoxNumber);
						canceller.Dispose();
						myLog.InsertUnexpectedError("M2003 C0003", Convert.ToUInt32(detected243));
						count = 0;
						midInfo = null;
						return ApciDef.ReturnCode.APCI_INFO_UNEXPECTED_ERROR;
					}
				}

				myPort.MailBoxDelete(myMailBoxNumber);
				canceller.Dispose();
			}

			// Each stored pair is decoded into MyMidList at the same index. The PID 234 buffer
			// goes into GetMidInfo's first parameter pair and the PID 243 buffer into its second.
			for (byte i = 0; i < myNoOfDetectedDevices; i++)
			{
				GetMidInfo(myHwMessage[i],
					myHwMessageLength[i],
					mySwMessage[i],
					mySwMessageLength[i],
					out MyMidList[i]);
			}

			// Finding no devices still returns APCI_OK with count 0 and midInfo null, so callers
			// must check count.
			if (myNoOfDetectedDevices == 0)
			{
				_myMidListPointer = 0;
				count = 0;
				midInfo = null;
			}
			else
			{
				// The last stored device is returned first and the pointer stays on it. With 3
				// devices this call returns entry 2, and GetNextMid then returns 1, then 0, then
				// APCI_ERR_NO_MORE_MIDS.
				_myMidListPointer = (byte)(myNoOfDetectedDevices - 1);
				midInfo = MyMidList[_myMidListPointer];
				count = myNoOfDetectedDevices;
			}

			return ApciDef.ReturnCode.APCI_OK;
		}

		/// <summary>
		/// Decodes one unit from two raw replies laid out as MID, PID, a count byte equal to the
		/// length minus 3, then the data. As callers pass them, uchHwMessage is the PID 243 reply
		/// and must be non-null, since its first byte becomes mid. uchSwMessage is the PID 234
		/// reply and is never read when its length is below 3. Fields that cannot be decoded stay
		/// empty or 0.
		/// </summary>
		public static void GetMidInfo(
			byte[] uchSwMessage,
			byte uchSwMessageLength,
			byte[] uchHwMessage,
			byte uchHwMessageLength,
			out ApciDef.MidInfo outMidStruct)
		{
			outMidStruct = new ApciDef.MidInfo
			{
				mid = uchHwMessage[0],
				hwPartNumber = string.Empty,
				hwIssue = string.Empty,
				swPartNumber = string.Empty,
				swIssue = string.Empty,
				make = string.Empty,
				architecture = 0,
				serialNumber = string.Empty,
				year = 0,
				month = 0,
				day = 0,
				ds1PartNumber = string.Empty,
				ds1Issue = string.Empty,
				ds2PartNumber = string.Empty,
				ds2Issue = string.Empty,
				rawHwInfo = string.Empty,
				rawSwInfo = string.Empty
			};

			// The data after the first four bytes is made printable and decoded as Latin-1 (code
			// page 28591). Each byte maps to one character, so string index i matches message byte
			// i + 4.
			const byte APCI_PID243_ASCII_POS = 4;

			var latinMessageWithoutHeader =
				uchHwMessage
					.Take(uchHwMessageLength)
					.Skip(APCI_PID243_ASCII_POS)
					.ToArray();

			MakePrintable(latinMessageWithoutHeader);

			var hwInfoString = System.Text.Encoding.GetEncoding(28591).GetString(latinMessageWithoutHeader, 0, latinMessageWithoutHeader.Length);

			// The PID 243 reply is used only when it has at least 10 bytes and its count byte
			// agrees with its length. A '*' at byte 9 means bytes 4 to 8 hold a five-character
			// make, which chooses the architecture; without the '*' the make stays empty and the
			// architecture unknown.
			if ((uchHwMessageLength >= 10) && (((uchHwMessage[2] == uchHwMessageLength - 3))))
			{
				if (uchHwMessage[9] == '*')
				{
					outMidStruct.make = hwInfoString.Substring(0, 5);
				}

				outMidStruct.architecture = GetArchitecture(outMidStruct.make);

				// Units not of the VTC_J1587 architecture keep everything after the first '*' as
				// printable raw text.
				if (outMidStruct.architecture != APCI_ARCHITECTURE_VTC_J1587)
				{
					var index = hwInfoString.IndexOf('*');

					if (index >= 0 && index < hwInfoString.Length)
					{
						outMidStruct.rawHwInfo = hwInfoString.Substring(index + 1);
					}
				}

				// The part number field starts at byte 10, just after the '*'. The returned
				// position is one past the field's end, and only VTC_J1587 units read a serial
				// number and date from there.
				var uchHWPos = GetPartNumberAndIssue(uchHwMessage, uchHwMessageLength, 10, outMidStruct.architecture,
					out outMidStruct.hwPartNumber,
					out outMidStruct.hwIssue);

				if (uchHWPos < uchHwMessageLength)
				{
					if (outMidStruct.architecture == APCI_ARCHITECTURE_VTC_J1587)
					{
						GetSerialNumberAndDate(uchHwMessage,
							uchHwMessageLength,
							uchHWPos,
							out outMidStruct.serialNumber,
							out outMidStruct.year,
							out outMidStruct.month,
							out outMidStruct.day);
					}
				}
			}

			// The count byte must equal the length minus 3. A zero-length reply never passes, so a
			// missing PID 234 answer leaves every software field empty.
			if ((uchSwMessageLength >= 3) && ((uchSwMessage[2] == uchSwMessageLength - 3)))
			{
				// Non-VTC units keep the whole data part from byte 3 as printable raw text.
				if (outMidStruct.architecture != APCI_ARCHITECTURE_VTC_J1587 && uchSwMessageLength > 3)
				{
					var message =
						uchSwMessage
							.Take(uchSwMessageLength)
							.Skip(3)
							.ToArray();

					MakePrintable(message);

					outMidStruct.rawSwInfo = System.Text.Encoding.GetEncoding(28591).GetString(message, 0, message.Length);
				}

				// Part number and issue start at byte 3. Only an 11-character VTC_J1587 field
				// yields an issue, and only then are up to two further '*'-terminated pairs read
				// into ds1 and ds2.
				var uchSWPos = GetPartNumberAndIssue(uchSwMessage, uchSwMessageLength, 3, outMidStruct.architecture,
					out outMidStruct.swPartNumber,
					out outMidStruct.swIssue);

				if ((outMidStruct.architecture == APCI_ARCHITECTURE_VTC_J1587) && (!string.IsNullOrEmpty(outMidStruct.swIssue)))
				{
					if (uchSWPos < uchSwMessageLength)
					{
						uchSWPos = GetPartNumberAndIssue(uchSwMessage, uchSwMessageLength, uchSWPos, outMidStruct.architecture,
							out outMidStruct.ds1PartNumber,
							out outMidStruct.ds1Issue);
					}

					if (uchSWPos < uchSwMessageLength)
					{
						GetPartNumberAndIssue(uchSwMessage, uchSwMessageLength, uchSWPos, outMidStruct.architecture,
							out outMidStruct.ds2PartNumber,
							out outMidStruct.ds2Issue);
					}
				}
			}
		}

		/// <summary>
		/// See comment to function GetFirstMidExcl() for usage.<p>
		/// Using the internally buffered information collected by the GetFirstMidExcl() request, this function may be called to return the next ECU information stored per MID.
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="pMidStruct">APCI internal MidInfo struct holding information about the collected ECU information stored for a MID in the list.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode GetNextMid(Port myPort, out ApciDef.MidInfo pMidStruct)
		{
			// pMidStruct stays null on every failure path. Each call moves the pointer one step
			// toward index 0 and returns APCI_ERR_NO_MORE_MIDS once it is there, which is also the
			// result before any scan.
			pMidStruct = null;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_GET_NEXT_MID)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			if (_myMidListPointer == 0)
			{
				return ApciDef.ReturnCode.APCI_ERR_NO_MORE_MIDS;
			}

			_myMidListPointer--;
			pMidStruct = MyMidList[_myMidListPointer];

			return ApciDef.ReturnCode.APCI_OK;
		}

		/// <summary>
		/// The function GetSingleMid() requests PID 243 and PID 234 from the selected ECU MID and returns the Communication Module Identification (MID) information using the pMidStruct parameter. This information could be architecture, make, hardware part number, hardware part issue number, software part number, serial number, year, month and day for production.
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="myLog">Communication log for diagnostic</param>
		/// <param name="mid">Communication Module Identification number which add the possibility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
		/// <param name="pInComStruct">Specifies how the communication should be done, please see the ApciDef.ComProps class definition for more information.</param>
		/// <param name="pMidStruct">MidInfo struct holding the information about the requested MID.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		public static ApciDef.ReturnCode GetSingleMid(Port myPort, Log myLog, byte mid, ApciDef.ComProps pInComStruct, out ApciDef.MidInfo pMidStruct)
		{
			byte retry;

			// 256-byte buffers fit any reply, since its Length is a byte; a buffer that is never
			// filled keeps length 0.
			var myHwMessage = new byte[256];
			byte myHwMessageLength = 0;

			var mySwMessage = new byte[256];
			byte mySwMessageLength = 0;

			ApciDef.ReturnCode outCode;
			ApciDef.MidInfo outMidInfo;

			J1587ReceiveMessage recMessage = null;

			pMidStruct = null;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_GET_SINGLE_MID)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// only increment retry counter if it is not set to infinity
			ApciDef.ComProps myComProps = pInComStruct;
			// Same retry adjustment as in GetFirstMidExcl, so numberOfRetries 0 still gives one
			// attempt.
			if (myComProps.numberOfRetries != 255)
			{
				myComProps.numberOfRetries++;
			}

			MailboxFilter myFilter;
			J1587SendMessage pSendBuffer;

			// The filter accepts only a PID 243 reply from this MID. This reply is required: no
			// answer after all attempts returns APCI_ERR_NO_ANSWER.
			myFilter = new MailboxFilter(mid, 0xF3, 0x270F, 0x270F, 0x270F);
			pSendBuffer = new J1587SendMessage(new byte[] { 0xAC, 0x80, 0xF3, mid }, 1);

			outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
			for (retry = myComProps.numberOfRetries; (outCode == ApciDef.ReturnCode.APCI_ERR_PENDING || outCode == ApciDef.ReturnCode.APCI_ERR_NO_ANSWER) && retry > 0; retry--)
			{
				outCode = myPort.SendReceive(pSendBuffer, myComProps.sendTimeout, myFilter, myComProps.receiveTimeout, out recMessage);
			}

			if (outCode == ApciDef.ReturnCode.APCI_OK)
			{
				if (recMessage.Message[1] == 0xF3)
				{
					Array.Copy(recMessage.Message, mySwMessage, recMessage.Length);
					mySwMessageLength = recMessage.Length;
				}
				else
				{
					myLog.InsertUnexpectedError("M2042 C0001", recMessage.Message[1]);
					return ApciDef.ReturnCode.APCI_INFO_UNEXPECTED_ERROR;
				}
			}
			else
			{
				return outCode;
			}

			// PID 234 is optional. If the retries run out with no answer, the NO_ANSWER case still
			// decodes the PID 243 reply with an empty PID 234 buffer.
			myFilter = new MailboxFilter(mid, 0xEA, 0x270F, 0x270F, 0x270F);
			pSendBuffer = new J1587SendMessage(new byte[] { 0xAC, 0x80, 0xEA, mid }, 1);

			outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
			for (retry = myComProps.numberOfRetries; (outCode == ApciDef.ReturnCode.APCI_ERR_PENDING || outCode == ApciDef.ReturnCode.APCI_ERR_NO_ANSWER) && retry > 0; retry--)
			{
				outCode = myPort.SendReceive(pSendBuffer, myComProps.sendTimeout, myFilter, myComProps.receiveTimeout, out recMessage);
			}

			switch (outCode)
			{
				case ApciDef.ReturnCode.APCI_OK:
					// A reply with another PID byte is logged and reported as an unexpected error
					// instead of being decoded.
					if (recMessage.Message[1] == 0xEA)
					{
						Array.Copy(recMessage.Message, myHwMessage, recMessage.Length);
						myHwMessageLength = recMessage.Length;
					}
					else
					{
						myLog.InsertUnexpectedError("M2042 C0002", recMessage.Message[1]);
						return ApciDef.ReturnCode.APCI_INFO_UNEXPECTED_ERROR;
					}

					goto case ApciDef.ReturnCode.APCI_ERR_NO_ANSWER;

				default:
					return outCode;

				case ApciDef.ReturnCode.APCI_ERR_NO_ANSWER:

					// Same parameter order as in GetFirstMidExcl: the PID 234 buffer goes into the
					// first pair and the PID 243 buffer into the second.
					GetMidInfo(myHwMessage,
						myHwMessageLength,
						mySwMessage,
						mySwMessageLength,
						out outMidInfo);

					// All variables are updated
					pMidStruct = outMidInfo;
					return ApciDef.ReturnCode.APCI_OK;
			}
		}

		/// <summary>
		/// Auxiliary method for updating MidInfo struct values.
		/// </summary>
		/// <param name="pszMake">Unit make value, used for checking if VCS 3 or VCS 4 architecture of received message so far.</param>
		/// <returns>Architecture VCS 3 (1) or VCS 4 (0).</returns>
		private static byte GetArchitecture(string pszMake)
		{
			// Case-insensitive ordinal match against four fixed make strings. An empty make, as
			// GetMidInfo leaves it when byte 9 is not '*', gives APCI_ARCHITECTURE_UNKNOWN.
			if (string.Compare(pszMake, "TORRONIX", StringComparison.OrdinalIgnoreCase) == 0 ||
				string.Compare(pszMake, "MACK4", StringComparison.OrdinalIgnoreCase) == 0 ||
				string.Compare(pszMake, "VOOBD", StringComparison.OrdinalIgnoreCase) == 0 ||
				string.Compare(pszMake, "VOOBN", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return APCI_ARCHITECTURE_VTC_J1587;
			}

			return APCI_ARCHITECTURE_UNKNOWN;
		}

		/// <summary>
		/// Replaces all bytes in the array which are not printable (below 0x20 or between 0x80 and 0x9F) with '?'.
		/// </summary>
		/// <param name="latin1Printable">Latin 1 byte buffer that is to be printable</param>
		private static void MakePrintable(byte[] latin1Printable)
		{
			// Changes the caller's array in place. GetMidInfo passes arrays made with Skip and
			// ToArray, so the stored reply buffers stay unchanged.
			for (int i = 0; i < latin1Printable.Length; i++)
			{
				if (IsLatin1Print(latin1Printable[i]) == false)
				{
					latin1Printable[i] = Convert.ToByte('?');
				}
			}
		}

		/// <summary>
		/// Check if a Latin 1 character is printable
		/// </summary>
		/// <param name="c">Location of character to Latin 1 character</param>
		/// <returns><b>true</b> if a Latin 1 character is printable<br/>
		/// <b>false</b> if a Latin 1 character is not printable</returns>
		private static bool IsLatin1Print(byte c)
		{
			// Accepts 32 to 127 and 160 to 255, so 127 counts as printable while bytes below 32
			// and 128 to 159 do not.
			return (c >= 32 && (c <= 127 || c >= 160));
		}

		/// <summary>
		/// Check if the position contains simple serial number and then extracts that to the string.
		/// </summary>
		/// <param name="uchMessage">Message to handle.</param>
		/// <param name="uchLength">Length of the message</param>
		/// <param name="uchPos">Position in the message to extract serial number</param>
		/// <param name="szSerialNumber">Extracted serial number</param>
		/// <param name="puchYear">Year, if date is included after serial number otherwise 0</param>
		/// <param name="puchMonth">Month, if date is included after serial number otherwise 0</param>
		/// <param name="puchDay">Day, if date is included after serial number otherwise 0</param>
		private static void GetSerialNumberAndDate(
			byte[] uchMessage,
			byte uchLength,
			byte uchPos,
			out string szSerialNumber, // Serial number should always be before the ':' character.
			out byte puchYear, // Should be set to 0 if not date is available.
			out byte puchMonth, // Should be set to 0 if not date is available.
			out byte puchDay) // Should be set to 0 if not date is available.
		{
			// All outputs start empty or 0 and are only set when a ':' follows a run of
			// alphanumeric bytes.
			szSerialNumber = string.Empty;
			puchYear = 0;
			puchMonth = 0;
			puchDay = 0;

			// uchMsgPos ends on the first ':' at or after uchPos, or on uchLength when there is
			// none.
			byte uchMsgPos = uchPos; // Seek the position of a month and day after the serial number
			while ((uchMsgPos < uchLength) &&
				   !(uchMessage[uchMsgPos] == ':'))
			{
				uchMsgPos++;
			}

			// Any non-alphanumeric byte before the ':' rejects the whole field and leaves serial
			// number and date empty.
			byte uchI = uchPos;
			while (uchI < uchMsgPos)
			{
				if (!(((byte)'0' <= uchMessage[uchI]) && (uchMessage[uchI] <= (byte)'9') ||
					  ((byte)'a' <= uchMessage[uchI]) && (uchMessage[uchI] <= (byte)'z') ||
					  ((byte)'A' <= uchMessage[uchI]) && (uchMessage[uchI] <= (byte)'Z')))
				{
					return;
				}

				uchI++;
			}

			// Without a ':' nothing is set. The serial number is capped at 20 bytes and stays
			// empty when ':' is the first byte.
			if (uchMsgPos < uchLength && uchMessage[uchMsgPos] == ':')
			{
				if (uchMsgPos != uchPos)
				{
					if ((uchMsgPos - uchPos) <= 20)
					{
						szSerialNumber = System.Text.Encoding.GetEncoding(28591).GetString(uchMessage, uchPos, uchMsgPos - uchPos);
					}
					else
					{
						szSerialNumber = System.Text.Encoding.GetEncoding(28591).GetString(uchMessage, uchPos, 20);
					}
				}

				// A date is read only when exactly three bytes follow the ':', as raw byte values
				// in the order day, month, year. For example, 'A','B','1',':',5,6,7 at the end
				// gives serial "AB1", day 5, month 6 and year 7.
				if ((uchLength - uchMsgPos) == 4)
				{
					puchYear = uchMessage[uchMsgPos + 3];
					puchMonth = uchMessage[uchMsgPos + 2];
					puchDay = uchMessage[uchMsgPos + 1];
				}
			}
		}

		/// <summary>
		/// Use this method to read the active or pending subassembly part number from the communication link to achieve the product assembly identification. 
		/// </summary>
		/// <param name="myLog">Specifies the log if results needs to be logged.</param>
		/// <param name="myPort">Specifies Port object to use.</param>
		/// <param name="mid">Communication Module Identification number which add the possiblility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
		/// <param name="uchSendPcmd">PID 254 command Send (TID 172) (PCMD_SEND (F9) for active or PCMD_SEND_PENDING (F6) for pending subassembly)</param>
		/// <param name="uchRespPcmd">PID 254 command Respond (TID 172) (PCMD_RESP (FA) for active or PCMD_RESP_PENDING (F7) for pending subassembly)</param>
		/// <param name="uchType">This parameter must be one of APCI_DATA1_SUBASSEMBLY_SA (E0) and APCI_DATA1_SUBASSMBLY_MSA (E1)</param>
		/// <param name="uchNumber">One based subassembly or modular subassembly number</param>
		/// <param name="pInComStruct">Specifies how the communication should be done, please see class definition for ApciDef.ComProps for more information</param>
		/// <param name="puchTotal">Returns a total number of subassemblies available (modular subassemblies if type is E1)</param>
		/// <param name="pszPartNumber">Returns the part number</param>
		/// <returns>Result of the request</returns>
		internal static ApciDef.ReturnCode ReadSubPartNumber(Port myPort,
			Log myLog,
			byte mid,
			byte uchSendPcmd,
			byte uchRespPcmd,
			byte uchType,
			byte uchNumber,
			ref ApciDef.ComProps pInComStruct,
			ref byte puchTotal,
			System.Text.StringBuilder pszPartNumber)
		{

			var pReceiveFilter = new MailboxFilter[2];
			J1587ReceiveMessage pReceiveData = null;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_READ_SUB_ASSEMBLY_PART_NUMBER)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// only increment retry counter if it is not set to infinity
			ApciDef.ComProps pInComData = pInComStruct;
			if (pInComData.numberOfRetries != 255)
			{
				pInComData.numberOfRetries++;
			}

			// SendReceive gets both filters, so either the expected response command or 0xE2 from
			// this MID, addressed to the tool, ends the wait.
			pReceiveFilter[0] = new MailboxFilter(mid, 0xFE, 0xAC, uchRespPcmd, 0x270F);
			pReceiveFilter[1] = new MailboxFilter(mid, 0xFE, 0xAC, 0xE2, 0x270F);

			// Request layout: tool MID, PID 254, target MID, then 3 as the count of the bytes that
			// follow, which are the send command, the type and the one-based number.
			var pSendBuffer = new J1587SendMessage(new byte[] { 0xAC, 0xFE, mid, 3, uchSendPcmd, uchType, uchNumber }, 1);

			ApciDef.ReturnCode outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
			byte retry;
			// Retries cover both pending and no answer. A final result other than APCI_OK is
			// returned unchanged.
			for (retry = pInComData.numberOfRetries; (outCode == ApciDef.ReturnCode.APCI_ERR_PENDING || outCode == ApciDef.ReturnCode.APCI_ERR_NO_ANSWER) && retry > 0; retry--)
			{
				outCode = myPort.SendReceive(pSendBuffer, pInComData.sendTimeout, pReceiveFilter, 2, pInComData.receiveTimeout, out pReceiveData);
			}

			if (outCode == ApciDef.ReturnCode.APCI_OK)
			{
				// A matching answer must have at least 8 bytes and echo the requested type in byte
				// 5 and number in byte 6. Only then is byte 7 written to puchTotal.
				if (pReceiveData.Message[4] == uchRespPcmd)
				{
					if (pReceiveData.Length < 8)
					{
						return ApciDef.ReturnCode.APCI_ERR_PROTOCOL_VIOLATION;
					}

					if (pReceiveData.Message[5] != uchType)
					{
						return ApciDef.ReturnCode.APCI_ERR_ANSWERED_REQUEST_NOT_FOUND;
					}

					if (pReceiveData.Message[6] != uchNumber)
					{
						return ApciDef.ReturnCode.APCI_ERR_ANSWERED_REQUEST_NOT_FOUND;
					}

					puchTotal = pReceiveData.Message[7];

					// Only a 19-byte answer carries a part number, in bytes 8 to 15, with leading
					// '0' characters skipped. "00012345" becomes "12345", and eight zeros give an
					// empty string; any other length leaves the builder empty.
					if (pReceiveData.Length == 19)
					{
						int uchj;
						for (uchj = 8; pReceiveData.Message[uchj] == '0' && uchj < 16; uchj++) { }

						// clear input StringBuilder before providing it with a new value. Otherwise it might contain several values after the method call.
						pszPartNumber.Clear();
						pszPartNumber.Append(System.Text.Encoding.GetEncoding(28591).GetString(pReceiveData.Message, uchj, (16 - uchj)));
					}
					else
					{
						// set empty string instead of containing an old value.
						pszPartNumber.Clear();
					}
				}
				else if (pReceiveData.Message[4] == 0xE2)
				{
					return ApciDef.ReturnCode.APCI_ERR_NO_PENDING_SUBASSEMBLY;
				}
				else
				{
					myLog.InsertUnexpectedError("M2027 C0001", pReceiveData.Message[4]);
					return ApciDef.ReturnCode.APCI_INFO_UNEXPECTED_ERROR;
				}
			}

			return outCode;
		}

		/// <summary>
		/// Extracts machine readable part number or machine readable part number and issue in the the position uchPos.
		/// </summary>
		/// <param name="uchMessage">Message to extract from</param>
		/// <param name="uchLength">Length of the message</param>
		/// <param name="uchPos">Position in the message to extract part number and issue</param>
		/// <param name="uchArchitecture">Architecture of the device that is answering</param>
		/// <param name="szPartNumber">Extracted part number</param>
		/// <param name="szIssue">Extracted issue (configuration)</param>
		/// <returns>Position in the  message where '*' was found (the position is increased by 1) after extraction</returns>
		private static byte GetPartNumberAndIssue(byte[] uchMessage, byte uchLength, byte uchPos, byte uchArchitecture, out string szPartNumber, out string szIssue)
		{
			// Scans from uchPos to the '*' that ends the field, or to the end of the message. It
			// always returns one past that point, so calls can be chained over consecutive fields.
			szPartNumber = string.Empty;
			szIssue = string.Empty;

			byte uchMsgPos = uchPos; // Set index to first character where part number should start.

			// Find seek position
			while ((uchMsgPos < uchLength) && !(uchMessage[uchMsgPos] == '*'))
			{
				uchMsgPos++;
			}

			// Check if PN is valid
			byte uchI = uchPos;
			// Each byte of the field must be alphanumeric for VTC_J1587 units or printable Latin-1
			// for others. One bad byte returns with both strings empty.
			while (uchI < uchMsgPos)
			{
				// Torronix architecture allows alphanumeric characters only.
				if (uchArchitecture == APCI_ARCHITECTURE_VTC_J1587)
				{
					if (!(((byte)'0' <= uchMessage[uchI]) && (uchMessage[uchI] <= (byte)'9') ||
						  ((byte)'a' <= uchMessage[uchI]) && (uchMessage[uchI] <= (byte)'z') ||
						  ((byte)'A' <= uchMessage[uchI]) && (uchMessage[uchI] <= (byte)'Z')))
					{
						uchMsgPos++;
						return uchMsgPos;
					}
				}
				else // Might be UPP
				{
					if (!IsLatin1Print(uchMessage[uchI]))
					{
						uchMsgPos++;
						return uchMsgPos;
					}
				}

				uchI++;
			}

			// Set part number and issue string for found result.
			if (((uchMsgPos - uchPos) == 11) && (uchArchitecture == APCI_ARCHITECTURE_VTC_J1587))
			{
				for (byte i = 0; i < 8; i++)
				{
					if (uchMessage[uchPos + i] != 0x30)
					{ // if not '0'
						szPartNumber = System.Text.Encoding.GetEncoding(28591).GetString(uchMessage, uchPos + i, 8 - i);
						szIssue = System.Text.Encoding.GetEncoding(28591).GetString(uchMessage, uchPos + 8, 3);
						break;
					}
				}
			}
			else
			{
				// Any other field is taken whole as the part number, capped at 20 bytes, so
				// szIssue stays empty for every other shape.
				if ((uchMsgPos - uchPos) <= 20)
				{
					szPartNumber = System.Text.Encoding.GetEncoding(28591).GetString(uchMessage, uchPos, uchMsgPos - uchPos);
				}
				else
				{
					szPartNumber = System.Text.Encoding.GetEncoding(28591).GetString(uchMessage, uchPos, 20);
				}
			}

			uchMsgPos++;

			return uchMsgPos;
		}
	}
}
