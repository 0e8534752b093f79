/*
 * One round of reading monitored values: for each parameter, asks the driver for the latest value
 * of its PID or PPID with the device time it was received at, and puts it into a copy of the
 * parameter's value record. A parameter whose value can't be had becomes an error of the round.
 */
namespace Torronix.ApciPlus.Tea2.Tasks
{
    using System;
    using System.Collections.Generic;
    using Architecture.Entities;
    using Architecture.Tasks;
    using Architecture.ValueRecord;
    using Error;
    using ValueRecord;

    internal class CheckMonitoredDataTask : Task
    {
        private readonly ParameterMonitoringTask owner;
        private readonly List<Tea2Parameter> parameters;
        private CheckMonitoredDataResult result;

        public CheckMonitoredDataTask(ParameterMonitoringTask owner, List<Tea2Parameter> parameters)
            : base(owner.Priority)
        {
            this.owner = owner;
            this.parameters = parameters;
            ProgressTracker = new BinaryProgressTracker();
        }

        public override void Execute()
        {
            var checkResult = new CheckMonitoredDataResult();
            foreach (Tea2Parameter parameter in parameters)
            {
                int time = 0;
                try
                {
                    IValueRecord value = ReadMonitoredValue(parameter, out time);
                    checkResult.Results[parameter] = new MonitoredValueAndTime(value, time);
                }
                catch (Exception e)
                {
                    checkResult.Errors.Add(new ParameterMonitoringException(parameter, e, time));
                }
            }

            result = checkResult;
            Set(TaskState.Completed);
        }

        public CheckMonitoredDataResult GetResult()
        {
            return result;
        }

        private IValueRecord ReadMonitoredValue(Tea2Parameter parameter, out int time)
        {
            ParameterBinding binding = parameter.ParameterBinding;
            byte mid = owner.Node.Mid;
            var value = (IValueRecord)parameter.Value.Clone();
            if (binding.PidStruct != null && binding.PidStruct.bFormat == 1)
            {
                SetText(value, owner.Service.CheckMonitoredStringPid(mid, binding.PidStruct, out time));
            }
            else if (binding.PidStruct != null)
            {
                SetNumbers(value, owner.Service.CheckMonitoredNumericPid(mid, binding.PidStruct, out time));
            }
            else if (binding.PpidStruct != null && binding.PpidStruct.bFormat == 1)
            {
                SetText(value, owner.Service.CheckMonitoredStringPpid(mid, binding.PpidStruct, out time));
            }
            else if (binding.PpidStruct != null)
            {
                SetNumbers(value, owner.Service.CheckMonitoredNumericPpid(mid, binding.PpidStruct, out time));
            }
            else
            {
                throw new ArgumentException("Only Pid struct and Ppid struct allowed.");
            }

            return value;
        }

        private static void SetNumbers(IValueRecord value, double[] numbers)
        {
            ((IHaveStorage)value).SetValue(numbers);
        }

        private static void SetText(IValueRecord value, string text)
        {
            ((IPrimitiveRecord)value).Value = text;
        }
    }

    /// <summary>
    /// The values a round of monitoring got, by parameter, and the parameters it got errors for.
    /// </summary>
    internal class CheckMonitoredDataResult
    {
        public Dictionary<Tea2Parameter, MonitoredValueAndTime> Results { get; } = new Dictionary<Tea2Parameter, MonitoredValueAndTime>();

        public List<ParameterMonitoringException> Errors { get; } = new List<ParameterMonitoringException>();
    }

    /// <summary>
    /// A monitored value with the device time (ms) it was received at.
    /// </summary>
    internal class MonitoredValueAndTime
    {
        public MonitoredValueAndTime(IValueRecord valueRecord, long time)
        {
            ValueRecord = valueRecord;
            Time = time;
        }

        public IValueRecord ValueRecord { get; }

        public long Time { get; }
    }
}
