// Stands in for the phone's main thread and its looper: one thread that runs what is posted to it, in order.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Handset
{
	sealed class MainLooper : SynchronizationContext, IDisposable
	{
		readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
		readonly Thread thread;

		public MainLooper()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		/// <summary>
		/// The first exception that escaped to the looper: on a phone it would have ended the app.
		/// </summary>
		public Exception Crash { get; private set; }

		void Loop()
		{
			SetSynchronizationContext(this);
			foreach (var (callback, state) in queue.GetConsumingEnumerable())
			{
				try
				{
					callback(state);
				}
				catch (Exception e)
				{
					Crash ??= e;
				}
			}
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			try
			{
				queue.Add((d, state));
			}
			catch (InvalidOperationException)
			{
				// The phone is off: nothing runs any more.
			}
		}

		public override void Send(SendOrPostCallback d, object state) => Run(() => d(state), TimeSpan.FromSeconds(30));

		public override SynchronizationContext CreateCopy() => this;

		/// <summary>
		/// Runs the function on the main thread and waits for it; its exception is thrown here.
		/// </summary>
		public T Run<T>(Func<T> function, TimeSpan timeout)
		{
			if (Thread.CurrentThread == thread)
				return function();
			var result = default(T);
			ExceptionDispatchInfo failure = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(_ =>
				{
					try
					{
						result = function();
					}
					catch (Exception e)
					{
						failure = ExceptionDispatchInfo.Capture(e);
					}
					finally
					{
						done.Set();
					}
				}, null);
				if (!done.Wait(timeout))
					throw new TimeoutException("the main thread did not answer within " + timeout);
			}
			failure?.Throw();
			return result;
		}

		public void Run(Action action, TimeSpan timeout) => Run(() => { action(); return 0; }, timeout);

		public void Dispose()
		{
			queue.CompleteAdding();
			if (Thread.CurrentThread != thread)
				thread.Join(TimeSpan.FromSeconds(10));
		}
	}
}
