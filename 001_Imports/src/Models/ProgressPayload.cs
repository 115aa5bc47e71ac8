/*
 * Bindable progress state holding a current count against a total, with Percent and Completed
 * derived from them. Each setter raises a change for Percent only when its own value actually
 * changed, so bound views refresh the computed value. TotalProgress can only be set through the
 * constructor.
 */
using System;
using Prism.Mvvm;

namespace Imports.Models
{
    public class ProgressPayload : BindableBase
    {
        private const double _APPROXIMATE_ZERO = 0.001;

        public ProgressPayload() { }

        public ProgressPayload(double currentProgress, double totalProgress)
        {
            CurrentProgress = currentProgress;
            TotalProgress = totalProgress;
        }

        #region Public Fields...

        private double _currentProgress;

        public double CurrentProgress
        {
            get => _currentProgress;
            set { if (SetProperty(ref _currentProgress, value)) RaisePropertyChanged(nameof(Percent)); }
        }

        private double _totalProgress;

        public double TotalProgress
        {
            get => _totalProgress;
            private set { if (SetProperty(ref _totalProgress, value)) RaisePropertyChanged(nameof(Percent)); }
        }

        /// <summary>
        /// A zero total gives 0 instead of dividing by zero, while 3 of 12 gives 25.
        /// </summary>
        public double Percent
            => TotalProgress == 0
            ? 0
            : CurrentProgress / TotalProgress * 100;

        /// <summary>
        /// Compares within 0.001 rather than exactly, so a default instance, 0 of 0, already counts
        /// as completed.
        /// </summary>
        public bool Completed => Math.Abs(CurrentProgress - TotalProgress) < _APPROXIMATE_ZERO;

        #endregion Public Fields...
    }
}
