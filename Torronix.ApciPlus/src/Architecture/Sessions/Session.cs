/*
 * Tracks one diagnostic session with a physical control unit by combining a count of entries with
 * an optional exclusive reserver object. Each public call wraps its internal work in logging on
 * entry and exit. Where both locks are taken, the parent's lock comes before the session's own
 * lock. The first counted entry initializes the target when the parent agrees, and the last leave
 * terminates it when the parent agrees. Reset, broadcast and DTC-setting commands build a task on
 * the ISO 14229 services of the target's connection, run it through a TaskDriver, and rethrow the
 * task's stored exception when it failed.
 */
using System;
using Newtonsoft.Json;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Services;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Sessions;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Sessions
{
	internal class Session : ISession, IDisposable
	{
		private static DoubleLog log = new DoubleLog(typeof(Session));
		private static readonly DoubleLog APILog = new DoubleLog("API");

		private readonly IFunctionalSessionCordinatable parent;
		private readonly object syncObject = new object();

		internal ISessionTarget target;

		/// <summary>
		/// Holds the number of Enter calls not yet matched by Leave. Zero means inactive, and Leave
		/// never takes it below zero.
		/// </summary>
		private uint counter;

		/// <summary>
		/// Holds the object with exclusive use of the session, compared by reference; null means
		/// the session is unreserved.
		/// </summary>
		internal object reserver;

		internal Session(IFunctionalSessionCordinatable parent, ISessionTarget target, INodeId nodeId)
		{
			NodeId = nodeId;
			this.parent = parent;
			this.target = target;
		}

		public INodeId NodeId { get; private set; }

		/// <summary>
		/// Passes this session as the reserver, so an unforced reset reserves the session for its
		/// own duration.
		/// </summary>
		public void Reset(ECUResetSubfunction resetType, Boolean forceReset, Tea2Plus.MaximumResetTimes maximumResetTimes)
		{
			string method = String.Format("Reset(resetType={0}, forceReset={1})", resetType, forceReset);
			ApiLogEnter(method);

			try
			{
				InternalReset(this, resetType, forceReset, maximumResetTimes);
			}
			finally
			{
				ApiLogLeave(method);
			}
		}

		public void Reset(object reserver, ECUResetSubfunction resetType, Boolean forceReset,
		                  Tea2Plus.MaximumResetTimes maximumResetTimes)
		{
			string method = String.Format("Reset(resetType={0}, forceReset={1})", resetType, forceReset);
			ApiLogEnter(method);

			try
			{
				InternalReset(reserver, resetType, forceReset, maximumResetTimes);
			}
			finally
			{
				ApiLogLeave(method);
			}
		}

		private void InternalReset(object reserver, ECUResetSubfunction resetType, Boolean forceReset,
		                           Tea2Plus.MaximumResetTimes maximumResetTimes)
		{
			// Stays false when forceReset is set, so the finally block never unreserves in that
			// case.
			bool reserverWasAlreadySet = false;

			if (!forceReset)
			{
				// Unless forced, the parent check and the reservation happen before any traffic is
				// sent. Reserve throws if a different object already holds the session.
				lock (parent.SyncObject)
				{
					parent.EnsureNotReserved(reserver);
					lock (syncObject)
					{
						Reserve(reserver, out reserverWasAlreadySet);
					}
				}
			}
			try
			{
				var broker = CommunicationBroker.Instance;
				var appLayer = GetIso14229();

				ushort testerAddress = ConnectionToAddress<TesterAddress>.Instance.Get(CommunicationBroker.Instance.GetConnection(appLayer));

				ushort targetAddress = ((NodeSessionTarget)target).nodeId.PhysicalAddress;

				var ecuResetTask = new EcuResetTask(appLayer, testerAddress, targetAddress,
				                                    TAType.Physical, false, (byte)(resetType),
				                                    maximumResetTimes, 0);

				// Runs the reset wrapped in DefaultBusSpeedTask, given the connection's original
				// bus speed as translated by ServiceTask.Translate.
				BaudrateIdentifier baudrate = GetOriginalBusSpeed(broker, appLayer);

				var taskDriver = new TaskDriver(new DefaultBusSpeedTask(ecuResetTask, false, baudrate, 0));

				taskDriver.Execute();
				// Throws only when the task both failed and captured an exception; a failed task
				// without one returns normally.
				if (ecuResetTask.State == Architecture.Tasks.TaskState.Failed && ecuResetTask.Exception != null)
				{
					throw ecuResetTask.Exception;
				}
			}
			finally
			{
				// For example, on an unreserved session the reset reserves it with the given
				// object and releases it here. If that same object already held the reservation,
				// the flag is true and the reservation stays.
				if (!forceReset && !reserverWasAlreadySet)
				{
					UnReserve(reserver);
				}
			}
		}

		private static BaudrateIdentifier GetOriginalBusSpeed(ICommunicationBroker broker,
		                                                      Communication.Iso15765.ApplicationLayer.IDiagnosticServices appLayer)
		{
			return ServiceTask.Translate((broker.GetConnection(appLayer) as Connection).OriginalBusSpeed);
		}

		/// <summary>
		/// Zeroes the count without taking syncObject and without calling Terminate or
		/// ChildSessionLeave, unlike Leave.
		/// </summary>
		internal void ClearCounter()
		{
			counter = 0;
		}

		public void DisableBroadcast()
		{
			ApiLogEnter("DisableBroadcast");

			try
			{
				// Keeps reception on but stops transmission of network-management messages on the
				// unit.
				ExecuteCommunicationControlTask(CommunicationControlSubFunction.enableRxAndDisableTx,
				                                CommunicationTypeParameter.NetworkManagementCommunicationMessage);
			}
			finally
			{
				ApiLogLeave("DisableBroadcast");
			}
		}

		public void EnableBroadcast()
		{
			ApiLogEnter("EnableBroadcast");

			try
			{
				ExecuteCommunicationControlTask(CommunicationControlSubFunction.enableRxAndTx,
				                                CommunicationTypeParameter.NetworkManagementCommunicationMessage);
			}
			finally
			{
				ApiLogLeave("EnableBroadcast");
			}
		}

		private void ExecuteCommunicationControlTask(
			CommunicationControlSubFunction subFunction,
			CommunicationTypeParameter communictationType)
		{
			// Both locks are held for the whole exchange, so Enter, TryEnter and Reserve on this
			// session wait until the command finishes.
			lock (parent.SyncObject)
			{
				lock (syncObject)
				{
					var dlcService = GetIso14229();
					ushort physAddr = ((NodeSessionTarget)target).nodeId.PhysicalAddress;
					// Addresses the request physically, from the tester address of the connection
					// to the unit's physical address.
					AI ai = new AI(ConnectionToAddress<TesterAddress>.Instance.Get(CommunicationBroker.Instance.GetConnection(dlcService)), physAddr, TAType.Physical);

					var communicationControlTask = new CommunicationControlTask(dlcService, ai, subFunction,
					                                                            communictationType, false,
					                                                            false, 0);

					var taskDriver = new TaskDriver(communicationControlTask);

					taskDriver.Execute();

					if (communicationControlTask.State == Architecture.Tasks.TaskState.Failed &&
					    communicationControlTask.Exception != null)
					{
						throw communicationControlTask.Exception;
					}
				}
			}
		}

		public void DisableDtcSetting()
		{
			ApiLogEnter("DisableDtcSetting");

			try
			{
				ExecuteControlDtcSettingTask(DTCSettingType.Off);
			}
			finally
			{
				ApiLogLeave("DisableDtcSetting");
			}
		}

		public void EnableDtcSetting()
		{
			ApiLogEnter("EnableDtcSetting");

			try
			{
				ExecuteControlDtcSettingTask(DTCSettingType.On);
			}
			finally
			{
				ApiLogLeave("EnableDtcSetting");
			}
		}

		private void ExecuteControlDtcSettingTask(DTCSettingType dtcSetting)
		{
			lock (parent.SyncObject)
			{
				lock (syncObject)
				{
					var dlcService = GetIso14229();
					ushort physAddr = ((NodeSessionTarget)target).nodeId.PhysicalAddress;
					AI ai = new AI(ConnectionToAddress<TesterAddress>.Instance.Get(CommunicationBroker.Instance.GetConnection(dlcService)), physAddr, TAType.Physical);

					var controlDtcSettingTask = new ControlDTCSettingTask(dlcService, ai, false, dtcSetting, null, false, 0);

					var taskDriver = new TaskDriver(controlDtcSettingTask);

					taskDriver.Execute();

					if (controlDtcSettingTask.State == Architecture.Tasks.TaskState.Failed &&
					    controlDtcSettingTask.Exception != null)
					{
						throw controlDtcSettingTask.Exception;
					}
				}
			}
		}

		/// <summary>
		/// Reserving again with the current holder reports alreadyReserved and changes nothing. A
		/// null reserver throws ArgumentNullException, and a different holder leads to
		/// SessionAlreadyReservedException.
		/// </summary>
		internal void Reserve(object reserver, out bool alreadyReserved)
		{
			lock (syncObject)
			{
				alreadyReserved = false;
				ValidateReserverNotNull(reserver);
				if (this.reserver != null && this.reserver == reserver)
				{
					alreadyReserved = true;
					return;
				}
				ThrowFromDoReserve(DoReserve(reserver, false));
			}
		}

		private static void ValidateReserverNotNull(object reserver)
		{
			if (reserver == null)
			{
				throw log.Both.Error(new ArgumentNullException("reserver", "Reserver cannot be emtpy"));
			}
		}

		/// <summary>
		/// Treats any non-zero result from DoReserve as an existing reservation.
		/// </summary>
		private void ThrowFromDoReserve(int reserve)
		{
			if (reserve == 0)
				return;

			throw log.Both.Error(new SessionAlreadyReservedException(this));

		}

		/// <summary>
		/// Returns 0 after taking the reservation and 2 when someone already holds it. When doEnter
		/// is set, it first counts an entry, which can succeed because no reserver is set yet.
		/// </summary>
		private int DoReserve(object reserver, bool doEnter)
		{
			if (this.reserver == null)
			{
				if (doEnter)
				{
					DoEnter(0);
				}
				this.reserver = reserver;
				return 0;
			}
			return 2;
		}

		/// <summary>
		/// Returns false only when a different object holds the session. Otherwise it clears the
		/// reservation and returns true, including when the session was already unreserved.
		/// </summary>
		internal Boolean UnReserve(object reserver)
		{
			lock (syncObject)
			{
				ValidateReserverNotNull(reserver);
				if (this.reserver != null && this.reserver != reserver)
				{
					return false;
				}
				this.reserver = null;
				return true;
			}
		}

		public void Enter()
		{
			ApiLogEnter("Enter");

			try
			{
				Enter(0);
			}
			finally
			{
				ApiLogLeave("Enter");
			}
		}

		internal void Enter(Int32 priority)
		{
			Enter(priority, null);
		}

		/// <summary>
		/// The reserver argument only reaches the parent check. DoEnter refuses whenever any
		/// reserver is set on this session, including the caller's own.
		/// </summary>
		internal void Enter(Int32 priority, Object reserver)
		{
			lock (parent.SyncObject)
			{
				parent.EnsureNotReserved(reserver);
				if (!DoEnter(priority))
				{
					throw log.Both.Error(new SessionsReservedException(this.reserver));
				}
			}
		}

		/// <summary>
		/// ChildSessionEnter is evaluated before the counter test, so the parent is told of every
		/// entry. For example, from 0 a successful call initializes the target and sets the count
		/// to 1; the next call only raises it to 2.
		/// </summary>
		private Boolean DoEnter(Int32 priority)
		{
			lock (syncObject)
			{
				EnsureAutomaticSessionHandlingOn();

				if (reserver != null)
				{
					return false;
				}

				if (parent.ChildSessionEnter(this) && counter == 0)
				{
					Initialize(priority);
				}

				++counter;
				return true;
			}
		}

		private void EnsureAutomaticSessionHandlingOn()
		{
			if (IsAtomaticSessionHandlingOff())
			{
				throw log.Both.Error(new AutomaticSessionHandlingOffException(
					"DiagnosticServices.AutomaticSessionHandling must be turned on in order to perform Enter or Leave on a physical session."));
			}
		}

		/// <summary>
		/// Any exception while reading the setting is swallowed, and the setting is then treated as
		/// on.
		/// </summary>
		private bool IsAtomaticSessionHandlingOff()
		{
			bool offline = false;
			try
			{
				offline = !GetIso14229().AutomaticSessionHandling;
			}
			catch
			{
			}
			return offline;
		}

		private Communication.Iso15765.ApplicationLayer.IDiagnosticServices GetIso14229()
		{
			return CommunicationBroker.Instance.GetIso14229Internal(((Tea2Plus.Sessions.NodeSessionTarget)target).connection);
		}

		public bool TryEnter()
		{
			ApiLogEnter("TryEnter");

			try
			{
				return InternalTryEnter();
			}
			finally
			{
				ApiLogLeave("TryEnter");
			}
		}


		/// <summary>
		/// Returns false instead of throwing when session handling is off or the parent is
		/// reserved. DoEnter still returns false if this session holds a reserver.
		/// </summary>
		private bool InternalTryEnter()
		{
			lock (parent.SyncObject)
			{
				if (IsAtomaticSessionHandlingOff())
				{
					return false;
				}
				if (parent.IsReserved())
				{
					return false;
				}
				return DoEnter(0);
			}
		}

		/// <summary>
		/// Like Enter, but a session reserved by the same reserver is entered as well.
		/// </summary>
		public void EnterReserved(object reserver)
		{
			ApiLogEnter("EnterReserved");

			try
			{
				lock (parent.SyncObject)
				{
					parent.EnsureNotReserved(reserver);
					if (!DoEnterReserved(reserver))
					{
						throw log.Both.Error(new SessionsReservedException(this.reserver));
					}
				}
			}
			finally
			{
				ApiLogLeave("EnterReserved");
			}
		}

		/// <summary>
		/// Returns false instead of throwing when session handling is off, the parent is reserved
		/// by someone else or this session is reserved by another reserver.
		/// </summary>
		public bool TryEnterReserved(object reserver)
		{
			ApiLogEnter("TryEnterReserved");

			try
			{
				lock (parent.SyncObject)
				{
					if (IsAtomaticSessionHandlingOff())
					{
						return false;
					}
					try
					{
						parent.EnsureNotReserved(reserver);
					}
					catch (Exception)
					{
						return false;
					}
					return DoEnterReserved(reserver);
				}
			}
			finally
			{
				ApiLogLeave("TryEnterReserved");
			}
		}

		/// <summary>
		/// Same as DoEnter, except that a reservation held by the given reserver does not refuse
		/// the entry.
		/// </summary>
		private Boolean DoEnterReserved(object reserver)
		{
			lock (syncObject)
			{
				EnsureAutomaticSessionHandlingOn();

				if (this.reserver != null && this.reserver != reserver)
				{
					return false;
				}

				if (parent.ChildSessionEnter(this) && counter == 0)
				{
					Initialize(0);
				}

				++counter;
				return true;
			}
		}

		/// <summary>
		/// Leaves as Leave does, unless the session is reserved by another reserver; then it
		/// returns false and the count stays.
		/// </summary>
		public bool LeaveReserved(object reserver)
		{
			ApiLogEnter("LeaveReserved");

			try
			{
				lock (syncObject)
				{
					if (this.reserver != null && this.reserver != reserver)
					{
						return false;
					}
					Leave(0);
					return true;
				}
			}
			finally
			{
				ApiLogLeave("LeaveReserved");
			}
		}

		internal void Initialize(Int32 priority)
		{
			if (null != target)
			{
				target.Initialize(priority);
			}
		}

		public void Leave()
		{
			ApiLogEnter("Leave");

			try
			{
				Leave(0);
			}
			finally
			{
				ApiLogLeave("Leave");
			}
		}

		/// <summary>
		/// Only the session lock is taken here. For example, a count of 2 drops to 1 with no other
		/// effect. From 1 it drops to 0, and the target is terminated if ChildSessionLeave returns
		/// true. With a count of 0 it does nothing beyond the handling check.
		/// </summary>
		internal void Leave(Int32 priority)
		{
			lock (syncObject)
			{
				EnsureAutomaticSessionHandlingOn();
				if (0 < counter)
				{
					if (0 == --counter)
					{
						if (parent.ChildSessionLeave(this))
						{
							Terminate(priority);
						}
					}
				}
			}
		}

		private void Terminate(Int32 priority)
		{
			if (null != target)
			{
				target.Terminate(priority);
			}
		}

		internal object SyncObject
		{
			get { return syncObject; }
		}

		public UInt32 Counter
		{
			get
			{
				lock (syncObject)
				{
					return counter;
				}
			}
			// Setting the count bypasses Initialize, Terminate and the parent notifications.
			internal set
			{
				lock (syncObject)
				{
					counter = value;
				}
			}
		}

		public Boolean IsActive
		{
			get
			{
				lock (syncObject)
				{
					return 0 != counter;
				}
			}
		}

		public Boolean IsReserved
		{
			get
			{
				lock (syncObject)
				{
					return null != reserver;
				}
			}
		}

		/// <summary>
		/// Drops the target, so Initialize and Terminate do nothing from then on.
		/// </summary>
		public void Dispose()
		{
			lock (syncObject)
			{
				target = null;
			}
		}

		private void ApiLogEnter(String method)
		{
			ApiLog(method, LogType.Enter);
		}

		private void ApiLogLeave(String method)
		{
			ApiLog(method, LogType.Leave);
		}

		private void ApiLog(String method, LogType logType)
		{
			// Produces lines such as "Session[<id>].Enter ENTER." by passing a lambda to
			// BothLogs.TryLog.
			BothLogs.TryLog(() => APILog.Both.API("Session[{0}].{1} {2}.", GetIdString(), method,
			                                      (LogType.Enter == logType) ? "ENTER" : "LEAVE"));
		}

		private string GetIdString()
		{
			// A Tea2PlusNodeId is shown in hexadecimal, and any other node id through its own
			// ToString.
			var tea2PlusNodeId = NodeId as Tea2PlusNodeId;
			if (null != tea2PlusNodeId)
			{
				return tea2PlusNodeId.ToHexString();
			}
			return NodeId.ToString();		}

		public override string ToString()
		{
			return NodeId.ToString();
		}

		private enum LogType
		{
			Enter,
			Leave
		}
	}
}
