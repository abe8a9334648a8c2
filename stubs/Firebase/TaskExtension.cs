// Stand-in for Firebase Extensions (Firebase.Extensions): the "main thread" continuation runs on the thread that completes the task, synchronously.
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
	public static class TaskExtension
	{
		public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
		{
			return task.ContinueWith(continuation, TaskContinuationOptions.ExecuteSynchronously);
		}

		public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
		{
			return task.ContinueWith(continuation, TaskContinuationOptions.ExecuteSynchronously);
		}
	}
}
