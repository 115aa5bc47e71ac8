// Stand-in for Nito.Mvvm: NotifyTask, a bindable watcher of a task that raises its changed
// properties when the task ends and never rethrows the task's exception.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Nito.Mvvm
{
    public sealed class NotifyTask : INotifyPropertyChanged
    {
        private NotifyTask(Task task)
        {
            Task = task;
            _ = WatchTaskAsync(task);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task Task { get; }

        public TaskStatus Status => Task.Status;

        public bool IsCompleted => Task.IsCompleted;

        public bool IsNotCompleted => !Task.IsCompleted;

        public static NotifyTask Create(Task task)
        {
            return new NotifyTask(task);
        }

        /// <summary>
        /// Starts the task at once; an exception thrown by the function itself faults the task.
        /// </summary>
        public static NotifyTask Create(Func<Task> asyncAction)
        {
            return new NotifyTask(RunAsync(asyncAction));
        }

        private static async Task RunAsync(Func<Task> asyncAction)
        {
            await asyncAction();
        }

        /// <summary>
        /// Waits for the task on the context that created this watcher, so the properties change
        /// there (the UI thread for the view models).
        /// </summary>
        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
                // The outcome is read from the task's properties; it is never rethrown.
            }

            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(IsCompleted));
            RaisePropertyChanged(nameof(IsNotCompleted));
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
