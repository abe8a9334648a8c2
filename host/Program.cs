using System;
using System.Globalization;
using System.Linq;

namespace Polygon2d.Host
{
	/// <summary>
	/// The start: `dotnet run --project host [-- data-folder [export]]` (export: the export tool). Reads commands that stand for the
	/// player's touches: click &lt;object name or native popup button&gt;, tap &lt;x&gt; &lt;y&gt;, drag, pinch, key &lt;key&gt;, pause, resume, frames &lt;n&gt;, scene, quit.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			using (var host = new GameHost())
			{
				Scenes.Export = args.Contains("export");
				host.Start(args.Length > 0 ? args[0] : "data");

				string line;
				while ((line = Console.ReadLine()) != null)
				{
					var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0)
					{
						continue;
					}

					switch (words[0])
					{
						case "click":
							if (words.Length < 2 || !host.Click(words[1]))
							{
								Console.WriteLine("no active object or popup button named " + (words.Length < 2 ? "" : words[1]));
							}
							break;
						case "tap":
							var point = words.Length < 2 ? new string[0] : words[1].Split(' ');
							if (point.Length == 2)
							{
								host.Tap(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture));
							}
							break;
						case "drag":
						case "pinch":
							// drag x0 y0 x1 y1; pinch with two fingers: ax0 ay0 bx0 by0 ax1 ay1 bx1 by1 (from, then to).
							var v = words[1].Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
							var points = Enumerable.Range(0, v.Length / 2).Select(i => new UnityEngine.Vector2(v[2 * i], v[2 * i + 1])).ToArray();
							host.Touch(points.Take(points.Length / 2).ToArray(), points.Skip(points.Length / 2).ToArray());
							break;
						case "network":
							// network off|on: the device loses or finds its connection.
							UnityEngine.Application.internetReachability = words.Length > 1 && words[1] == "off" ? UnityEngine.NetworkReachability.NotReachable : UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
							break;
						case "key":
							// key <KeyCode>, e.g. key Escape: the device's back button.
							UnityEngine.Input.SimulateKeyDown((UnityEngine.KeyCode)Enum.Parse(typeof(UnityEngine.KeyCode), words[1]));
							host.Frames(3);
							break;
						case "pause":
						case "resume":
							// The app goes to the background and comes back.
							host.Pause(words[0] == "pause");
							break;
						case "frames":
							host.Frames(words.Length < 2 ? 1 : int.Parse(words[1]));
							break;
						case "scene":
							foreach (var description in host.Describe())
							{
								Console.WriteLine(description);
							}
							break;
						case "quit":
							return 0;
						default:
							Console.WriteLine("commands: click <object name or popup button>, tap <x> <y>, drag <x0 y0 x1 y1>, pinch <ax0 ay0 bx0 by0 ax1 ay1 bx1 by1>, key <key>, pause, resume, frames <n>, scene, quit");
							break;
					}
				}
			}
			return 0;
		}
	}
}
