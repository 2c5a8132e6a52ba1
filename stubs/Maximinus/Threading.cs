// Stands in for the Maximinus engine: managed worker threads.
using System.Collections.Concurrent;
using System.Threading;

namespace Maximinus.Threading
{
	public delegate void ThreadTaskDelegate();
	public delegate void ThreadTaskEndDelegate(int taskId);

	public class ThreadTask
	{
		static int lastId;
		public readonly int Id = Interlocked.Increment(ref lastId);
		public readonly ThreadTaskDelegate Task;
		public readonly ThreadTaskEndDelegate End;

		public ThreadTask(ThreadTaskDelegate task, ThreadTaskEndDelegate end = null)
		{
			Task = task;
			End = end;
		}
	}

	public class ManagedThread
	{
		readonly BlockingCollection<ThreadTask> tasks = new BlockingCollection<ThreadTask>();
		volatile bool killed;

		public ManagedThread() : this(0)
		{
		}

		public ManagedThread(int core, bool unused = true)
		{
			new Thread(Run) { IsBackground = true }.Start();
		}

		void Run()
		{
			while (!killed)
			{
				if (tasks.TryTake(out ThreadTask task, 100))
				{
					task.Task();
					task.End?.Invoke(task.Id);
				}
			}
		}

		public void AddTask(ThreadTask task)
		{
			tasks.Add(task);
		}

		public void Kill()
		{
			killed = true;
		}

		public void KillImmediately()
		{
			killed = true;
		}
	}

	public class ManagedThreadEveryFrame : ManagedThread
	{
		public ManagedThreadEveryFrame(int core) : base(core)
		{
		}
	}
}

namespace Maximinus
{
	public static class ThreadExtensions
	{
		public static void SetProcessorAffinity(this Thread thread, params int[] cores)
		{
		}
	}
}
