using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Polygon2d.Tests
{
	/// <summary>
	/// Runs the game as the start does (`dotnet run --project host`), with typed commands on its
	/// standard input and a data folder of its own, and hands back what it printed.
	/// </summary>
	public sealed class GameRun : IDisposable
	{
		public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "polygon2d-test-" + Guid.NewGuid().ToString("N"));

		// What the start takes after the data folder (export: the export tool).
		private readonly string[] _startArguments;

		public GameRun(params string[] startArguments)
		{
			_startArguments = startArguments;
		}

		public string Run(params string[] commands)
		{
			// One game at a time on this machine: the content server's port is a setting of the game.
			using (Lock())
			{
				return RunAlone(commands);
			}
		}

		internal static FileStream Lock()
		{
			while (true)
			{
				try
				{
					return new FileStream(Path.Combine(Path.GetTempPath(), "polygon2d-game.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException)
				{
					System.Threading.Thread.Sleep(200);
				}
			}
		}

		private string RunAlone(string[] commands)
		{
			var start = new ProcessStartInfo("dotnet")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = AppContext.BaseDirectory
			};
			start.ArgumentList.Add(typeof(Host.GameHost).Assembly.Location);
			start.ArgumentList.Add(DataPath);
			foreach (var argument in _startArguments)
			{
				start.ArgumentList.Add(argument);
			}
			using (var process = Process.Start(start))
			{
				var error = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEndAsync();
				foreach (var command in commands)
				{
					process.StandardInput.WriteLine(command);
				}
				process.StandardInput.WriteLine("quit");
				Assert.True(process.WaitForExit(120000), "the game did not quit");
				return output.Result + error.Result;
			}
		}

		public void Dispose()
		{
			if (Directory.Exists(DataPath))
			{
				Directory.Delete(DataPath, true);
			}
		}
	}
}
