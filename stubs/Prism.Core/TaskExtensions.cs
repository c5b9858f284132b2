// Stand-in for Prism.Core (System.Threading.Tasks.TaskExtensions): fire-and-forget awaiting of a task.

namespace System.Threading.Tasks
{
    public static class TaskExtensions
    {
        /// <summary>Awaits the task without blocking the caller; a failure goes to <paramref name="errorCallback"/>.</summary>
        public static async void Await(this Task task, Action<Exception> errorCallback = null)
        {
            try
            {
                await task;
            }
            catch (Exception exception)
            {
                errorCallback?.Invoke(exception);
            }
        }
    }
}
