using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Keeps track of progress for some execution, where it is also possible to create sub statuses and
    /// plug them in, to calculate the overall progress of sub trackers.
    /// </summary>
    internal class ProgressStatus : IObservable<int>
    {
        /// <summary>
        /// Child trackers whose average becomes this tracker's progress.
        /// </summary>
        private readonly List<ProgressStatus> subProgressStatus;

        private readonly Subject<int> progressSubject;

        public ProgrammingState ActionName { get; }

        /// <summary>
        /// Current progress percentage
        /// </summary>
        public int Progress { get; private set; }

        /// <summary>
        /// Progress starts at 0 and only increases through UpdateProgress.
        /// </summary>
        public ProgressStatus(ProgrammingState actionName)
        {
            Progress = 0;
            subProgressStatus = new List<ProgressStatus>();
            progressSubject = new Subject<int>();
            ActionName = actionName;
        }

        public ProgressStatus()
            : this(ProgrammingState.Undefined)
        { }

        public void AddSubStatus(ProgressStatus status)
        {
            // Child errors and completion are ignored, and only child progress values are
            // forwarded to this tracker.
            status.Subscribe(result => UpdateProgress(result), error => { return; }, () => { return; });
            this.subProgressStatus.Add(status);
        }

        /// <summary>
        /// Updates the progress if the new value is greater than the current.
        /// </summary>
        public bool UpdateProgress(int progressValue)
        {
            // Lower or equal values are dropped, so progress never decreases through this path.
            // With children present, their average is the value compared.
            int candidate = subProgressStatus.Any() ? subProgressStatus.Sum(x => x.Progress) / subProgressStatus.Count : progressValue;
            if (candidate > this.Progress)
            {
                this.Progress = progressValue;
                // With children present, the published value is their average and replaces the
                // value just stored.
                progressSubject.OnNext(CalculateProgress());
                return true;
            }
            return false;
        }
	    
        /// <summary>
        /// Integer average of the children, for example 50 and 75 give 62. Without children the
        /// current value is returned unchanged.
        /// </summary>
        public int CalculateProgress()
        {
            this.Progress = subProgressStatus.Any() ? Convert.ToInt32(subProgressStatus.Sum(x => x.Progress) / subProgressStatus.Count) : this.Progress;
            return this.Progress;
        }

        /// <summary>
        /// Subscribes an observer to the progress updates.
        /// </summary>
        /// <param name="observer"/>
        public IDisposable Subscribe(IObserver<int> observer)
        {
            return progressSubject.Subscribe(observer);
        }
    }
}
