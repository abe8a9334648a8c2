using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Briralix.Polygon2d;
using UnityEngine;
using Xunit;
using Zenject;

namespace Polygon2d.Tests
{
	public class MusicTests
	{
		// The second finished picture unlocks one of the server's two tracks (its popup names it); in the next picture's
		// viewer the music menu lists it unlocked, the other locked, and its play button plays the track file downloaded
		// from the server, its pause button stops it.
		[Fact]
		public void ASecondFinishedPictureUnlocksATrackThatPlaysFromTheServer()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(SecondPicture.ToTheUnlockedTune.Concat(new[]
				{
					"scene", "click unlockedOkButton", "frames 60", "click nextButton", "frames 60", "click UIPremiumImageBanner(Clone)/rewardAdsButton",
					"frames 300", "click musicButton", "frames 40", "scene", "click playButton", "frames 120", "click pauseButton", "frames 10"
				}).ToArray());

				var track = Regex.Match(output, "unlockedNameText \"(\\w+ tune)\"").Groups[1].Value;
				Assert.NotEmpty(track);
				var menu = output.Substring(output.IndexOf("Log event: music_open", StringComparison.Ordinal));
				Assert.Equal(new[] { "Locked", track }, Regex.Matches(menu, "^            nameText \"(.*)\"", RegexOptions.Multiline).Select(m => m.Groups[1].Value).OrderBy(n => n != "Locked"));
				var file = "file://" + Path.Combine(game.DataPath, "musics", "music_tune.wav");
				Assert.Contains("GetRequestCoroutine: http://127.0.0.1:8765/db/music_tune.wav\n", menu);
				Assert.InRange(menu.IndexOf("AudioSource.Play: " + file + "\n", StringComparison.Ordinal), 0, menu.IndexOf("AudioSource.Stop: " + file + "\n", StringComparison.Ordinal));
			}
		}

		// Buttons play the configured clips through the AudioManager: the music button and the menu's close button
		// the click, the viewer's done button the completion sound.
		[Fact]
		public void ButtonsPlayTheConfiguredClips()
		{
			using (var game = new GameRun())
			{
				var output = game.Run("frames 60", "click acceptWelcomeButton", "frames 150", "click musicButton", "frames 30", "click closeButton",
					"frames 30", "click okButton", "frames 30");
				Assert.Equal(2, output.Split('\n').Count(l => l.Trim() == "AudioSource.PlayOneShot: button"));
				Assert.Contains("AudioSource.PlayOneShot: complete_coloring", output);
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
