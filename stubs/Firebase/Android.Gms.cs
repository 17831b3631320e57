// Stands for Xamarin.GooglePlayServices.Tasks: Google Play services' Task, and awaiting it from C# (Android.Gms.Extensions).
using System;
using System.Runtime.CompilerServices;

namespace Android.Gms.Tasks
{
    public class Task
    {
        internal Task(System.Threading.Tasks.Task<object> work)
        {
            Work = work;
        }

        internal System.Threading.Tasks.Task<object> Work { get; }

        // Runs the work now; its result or its exception becomes the task's outcome.
        internal static Task Run(Func<object> work)
        {
            try
            {
                return new Task(System.Threading.Tasks.Task.FromResult(work()));
            }
            catch (Exception e)
            {
                return new Task(System.Threading.Tasks.Task.FromException<object>(e));
            }
        }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<object> GetAwaiter(this Android.Gms.Tasks.Task task)
        {
            return task.Work.GetAwaiter();
        }

        public static async System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : class
        {
            return (TResult)await task.Work;
        }
    }
}
