using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Briralix.Polygon2d;
using GameServer;
using UnityEngine;
using Xunit;
using Zenject;

namespace Polygon2d.Tests
{
	public class MusicTests
	{
		// The second finished picture unlocks one of the server's two tracks (its popup names it); once the popup is closed
		// the music menu opens there; in the next picture's viewer the music menu lists it unlocked, the other locked, and
		// its play button plays the track file downloaded from the server, its pause button stops it.
		[Fact]
		public void ASecondFinishedPictureUnlocksATrackThatPlaysFromTheServer()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(SecondPicture.ToTheUnlockedTune.Concat(new[]
				{
					"scene", "click unlockedOkButton", "frames 60", "click musicButton", "frames 40", "key Escape", "frames 40", "click nextButton", "frames 60",
					"click UIPremiumImageBanner(Clone)/rewardAdsButton", "frames 300", "click musicButton", "frames 40", "scene", "click playButton", "frames 120",
					"click pauseButton", "frames 10"
				}).ToArray());

				var track = Regex.Match(output, "unlockedNameText \"(\\w+ tune)\"").Groups[1].Value;
				Assert.NotEmpty(track);
				var next = output.IndexOf("Log event: coloring_start", output.IndexOf("unlockedNameText", StringComparison.Ordinal), StringComparison.Ordinal);
				Assert.InRange(output.IndexOf("Log event: music_open", StringComparison.Ordinal), 0, next);
				var menu = output.Substring(output.IndexOf("Log event: music_open", next, StringComparison.Ordinal));
				Assert.Equal(new[] { "Locked", track }, Regex.Matches(menu, "^            nameText \"(.*)\"", RegexOptions.Multiline).Select(m => m.Groups[1].Value).OrderBy(n => n != "Locked"));
				var file = "file://" + Path.Combine(game.DataPath, "musics", "music_tune.wav");
				Assert.Contains("GetRequestCoroutine: http://127.0.0.1:8765/db/music_tune.wav\n", menu);
				Assert.InRange(menu.IndexOf("AudioSource.Play: " + file + "\n", StringComparison.Ordinal), 0, menu.IndexOf("AudioSource.Stop: " + file + "\n", StringComparison.Ordinal));
			}
		}

		// A track file comes from the game server, is kept under persistentDataPath and handed on as a clip; a file the
		// server does not have hands on no clip (the music item then shows its error popup).
		[Fact]
		public void ATrackIsDownloadedFromTheServerAndAMissingOneGivesNoClip()
		{
			var data = Path.Combine(Path.GetTempPath(), "polygon2d-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(data, "server", "db"));
			File.Copy(Path.Combine(ContentServer.DefaultRoot, "db", "music_tune.wav"), Path.Combine(data, "server", "db", "tune.wav"));
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var oldServer = RuntimeGameConfig.Server;
			var objects = new GameObject("managers");
			try
			{
				using (var server = new ContentServer(Path.Combine(data, "server"), port))
				{
					Application.persistentDataPath = Path.Combine(data, "player");
					Resources.Folder = Path.Combine(AppContext.BaseDirectory, "Resources");
					RuntimeGameConfig.Server = server.Url;
					var runtimeGameConfig = new RuntimeGameConfig();
					runtimeGameConfig.Servers.Servers = new List<string> { server.Url };
					var container = new DiContainer();
					container.BindInstance(Resources.Load<GameConfig>("GameConfig"));
					container.BindInstance(runtimeGameConfig);
					container.BindInstance(objects.AddComponent<Briralix.CoroutineManager>());
					container.BindInstance(objects.AddComponent<Briralix.GlobalCoroutineManager>());
					container.BindInterfacesAndSelfTo<DatabaseManager>().AsSingle();
					container.BindInterfacesAndSelfTo<StorageManager>().AsSingle();
					var storage = container.Resolve<StorageManager>();

					Assert.EndsWith("/musics/tune.wav", Load(storage, "tune.wav").name);
					Assert.True(File.Exists(Path.Combine(data, "player", "musics", "tune.wav")));
					Assert.Null(Load(storage, "missing.wav"));
				}
			}
			finally
			{
				RuntimeGameConfig.Server = oldServer;
				UnityEngine.Object.DestroyImmediate(objects);
				Directory.Delete(data, true);
			}
		}

		private static AudioClip Load(StorageManager storage, string file)
		{
			AudioClip clip = null;
			var done = false;
			storage.GetAudioFile(GameEnums.FileDownloadPriority.Audio, "musics/", file, false, result =>
			{
				clip = result;
				done = true;
			});
			for (int i = 0; i < 1000 && !done; i++)
			{
				EngineLoop.Frame();
				Thread.Sleep(5);
			}
			Assert.True(done);
			return clip;
		}

		// Buttons play the configured clips through the AudioManager (the music button the click, the viewer's done
		// button the completion sound) until the settings turn the sounds off.
		[Fact]
		public void ButtonsPlayTheConfiguredClipsUntilTheSoundsAreTurnedOff()
		{
			using (var game = new GameRun())
			{
				var output = game.Run("frames 60", "click acceptWelcomeButton", "frames 150", "click musicButton", "frames 30", "click okButton", "frames 60",
					"click closeTutorialButton", "frames 150", "click soundsToggler/button", "frames 20", "click UIShareApp/openButton", "frames 20",
					"click UIShareApp/shareButton", "frames 5");
				var toggle = output.IndexOf("Log event: settings_toggle", StringComparison.Ordinal);
				Assert.InRange(output.IndexOf("AudioSource.PlayOneShot: button", StringComparison.Ordinal), 0, output.IndexOf("AudioSource.PlayOneShot: complete_coloring", StringComparison.Ordinal));
				Assert.InRange(output.IndexOf("AudioSource.PlayOneShot: complete_coloring", StringComparison.Ordinal), 0, toggle);
				Assert.DoesNotContain("AudioSource.PlayOneShot", output.Substring(toggle));
				Assert.Contains("Log event: share_button_link", output.Substring(toggle));
			}
		}

		// The sound setting mutes one-shot clips, the music setting keeps a track from playing (listeners still hear
		// of it), a clip is not repeated while it still sounds, and StopAudio stops only the current track; each
		// vibration follows its own setting.
		[Fact]
		public void SoundMusicAndVibrationFollowTheirSettings()
		{
			var container = new DiContainer();
			SignalBusInstaller.Install(container);
			container.DeclareSignal<OnPlayAudioClipSignal>().OptionalSubscriber();
			container.DeclareSignal<OnStopAudioClipSignal>().OptionalSubscriber();
			var gameConfig = ScriptableObject.CreateInstance<GameConfig>();
			gameConfig.Sounds = new GameDictionaries.SoundsDictionary { { GameEnums.Sounds.Button, AudioClip.Create("button", 44100, 1, 44100, false) } };
			var runtimeGameConfig = new RuntimeGameConfig();
			container.BindInstance(gameConfig);
			container.BindInstance(runtimeGameConfig);
			var heard = 0;
			container.Resolve<SignalBus>().Subscribe<OnPlayAudioClipSignal>(() => heard++);

			var go = new GameObject("AudioManager");
			try
			{
				var audioManager = go.AddComponent<AudioManager>();
				container.Inject(audioManager);
				audioManager.Initialize();
				var source = go.transform.Find("audioSource").GetComponent<AudioSource>();

				runtimeGameConfig.Settings.Sounds = false;
				AudioManager.PlayOneShot(GameEnums.Sounds.Button);
				Assert.Equal(0, source.oneShotCount);
				EngineLoop.RunFrames(40);
				runtimeGameConfig.Settings.Sounds = true;
				AudioManager.PlayOneShot(GameEnums.Sounds.Button);
				AudioManager.PlayOneShot(GameEnums.Sounds.Button);
				Assert.Equal(1, source.oneShotCount);

				var track = AudioClip.Create("track", 44100, 1, 44100, false);
				runtimeGameConfig.Settings.Musics = false;
				audioManager.PlayAudio(track);
				Assert.False(source.isPlaying);
				Assert.Equal(1, heard);
				runtimeGameConfig.Settings.Musics = true;
				audioManager.PlayAudio(track);
				Assert.True(source.isPlaying);
				Assert.False(audioManager.StopAudio(AudioClip.Create("other", 10, 1, 44100, false)));
				Assert.True(source.isPlaying);
				Assert.True(audioManager.StopAudio(track));
				Assert.False(source.isPlaying);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(go);
			}

			var vibroManager = new VibroManager();
			container.Inject(vibroManager);
			VibroWrapper.Played.Clear();
			runtimeGameConfig.Settings.VibrationRight = true;
			runtimeGameConfig.Settings.VibrationWrong = false;
			vibroManager.PlayVibroLight();
			vibroManager.PlayVibroHeavy();
			Assert.Equal(new[] { "light" }, VibroWrapper.Played);
		}
	}
}
