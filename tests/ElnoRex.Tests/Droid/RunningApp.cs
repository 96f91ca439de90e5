using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Handset;
using Xunit;

namespace ElnoRex.Tests.Droid
{
	/// <summary>
	/// The app as a user meets it, for job tests:
	///
	///   using var app = new RunningApp();          // MainActivity started on a phone
	///   app.Phone.WaitFor(AppResources.LogInButtonText);
	///   app.Phone.Tap(AppResources.LogInButtonText);
	///   app.Phone.Type(placeholder, "text"); app.Phone.Return(placeholder);
	///   app.Phone.Answer(AppResources.OK);          // alerts; Back(), Drawer(), Refresh()
	///   app.Restart();                             // a second start on the same data
	///   app.Restart(backend: true);                // the backend stand-in started again too
	///   app.ErrorOutput                            // standard error since start (sign-in codes)
	///
	/// The backend stand-in (stubs/ElnoRexApi, built beside the tests) runs once per test run on a
	/// free 127.0.0.1 port with a fresh ELNOREX_API_DATA_DIR and keeps its state for the whole run,
	/// so each test signs up its own users. Each RunningApp has fresh ANDROID_DATA_DIR and
	/// COGNITO_DATA_DIR folders, deleted on Dispose. Phone (stubs/Device) documents the screen's
	/// text and the touches; every call waits for the app's main thread, and WaitFor polls until
	/// the app's asynchronous work shows.
	/// Tests that start the app share process-wide state: mark their class
	/// [Collection(RunningApp.Collection)] so they run one after another.
	/// </summary>
	public sealed class RunningApp : IDisposable
	{
		public const string Collection = "running app";

		static readonly Lazy<string> endpoint = new Lazy<string>(StartBackend);
		static readonly DirectoryInfo backendData = Directory.CreateTempSubdirectory("elnorex-api-");
		static Process backendProcess;
		static readonly ErrorTee error = new ErrorTee(Console.Error);

		readonly string data = Path.Combine(Path.GetTempPath(), "elnorex-" + Guid.NewGuid().ToString("N"));

		public RunningApp()
		{
			Environment.SetEnvironmentVariable("ELNOREX_API_ENDPOINT", endpoint.Value);
			Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(data, "android"));
			Environment.SetEnvironmentVariable("COGNITO_DATA_DIR", Path.Combine(data, "cognito"));
			Console.SetError(error);
			error.Clear();
			Phone = new Phone();
		}

		public Phone Phone { get; private set; }

		public string ErrorOutput => error.Text;

		/// <summary>
		/// Ends the app and starts it again on the same data folders; with backend, the backend
		/// stand-in is ended and started again on its data folder in between.
		/// </summary>
		public void Restart(bool backend = false)
		{
			Phone.Dispose();
			if (backend)
			{
				backendProcess.Kill();
				backendProcess.WaitForExit();
				Launch(endpoint.Value);
			}
			Phone = new Phone();
		}

		public void Dispose()
		{
			Phone.Dispose();
			try
			{
				Directory.Delete(data, true);
			}
			catch (DirectoryNotFoundException)
			{
			}
		}

		static string StartBackend()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var url = "http://127.0.0.1:" + port;
			AppDomain.CurrentDomain.ProcessExit += (s, e) =>
			{
				backendProcess.Kill();
				backendProcess.WaitForExit();
				backendData.Delete(true);
			};
			Launch(url);
			return url;
		}

		/// <summary>
		/// Starts the backend stand-in at url and waits until it listens.
		/// </summary>
		static void Launch(string url)
		{
			var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
			start.Environment["ELNOREX_API_DATA_DIR"] = backendData.FullName;
			start.ArgumentList.Add(FindBackend());
			start.ArgumentList.Add("--urls");
			start.ArgumentList.Add(url);
			backendProcess = Process.Start(start);
			backendProcess.OutputDataReceived += (s, e) => { };
			backendProcess.ErrorDataReceived += (s, e) => { };
			backendProcess.BeginOutputReadLine();
			backendProcess.BeginErrorReadLine();
			for (var tries = 0; ; tries++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", new Uri(url).Port))
						return;
				}
				catch (SocketException) when (tries < 200 && !backendProcess.HasExited)
				{
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// ElnoRexApi.dll as built in the repository, in the tests' own configuration when there.
		/// </summary>
		static string FindBackend([CallerFilePath] string source = "")
		{
			var bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", "stubs", "ElnoRexApi", "bin"));
			var configuration = AppContext.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
			var builds = Directory.GetFiles(bin, "ElnoRexApi.dll", SearchOption.AllDirectories);
			return builds.OrderByDescending(path => path.Contains(Path.DirectorySeparatorChar + configuration + Path.DirectorySeparatorChar)).ThenByDescending(File.GetLastWriteTimeUtc).First();
		}

		/// <summary>
		/// Standard error goes on to where it went and is also kept for the running app.
		/// </summary>
		sealed class ErrorTee : TextWriter
		{
			readonly TextWriter inner;
			readonly StringBuilder text = new StringBuilder();

			public ErrorTee(TextWriter inner)
			{
				this.inner = inner;
			}

			public override Encoding Encoding => inner.Encoding;

			public string Text
			{
				get { lock (text) return text.ToString(); }
			}

			public void Clear()
			{
				lock (text) text.Clear();
			}

			public override void Write(char value)
			{
				lock (text) text.Append(value);
				inner.Write(value);
			}

			public override void Write(string value)
			{
				lock (text) text.Append(value);
				inner.Write(value);
			}
		}
	}
}

namespace ElnoRex.Tests.Droid
{
	[CollectionDefinition(RunningApp.Collection, DisableParallelization = true)]
	public class RunningAppCollection
	{
	}
}
