using Briralix.Polygon2d;
using Xunit;

namespace Polygon2d.Tests
{
	public class StartUpTests
	{
		[Fact]
		public void FirstRunAsksConsentThenOpensTheTutorialPictureAndASecondRunOpensTheList()
		{
			using (var game = new GameRun())
			{
				var first = game.Run("frames 60", "scene", "click acceptWelcomeButton", "frames 150", "scene");
				Assert.Contains("scene Initialize", first);
				Assert.Contains("scene Viewer", first);
				Assert.Contains("UIGdprWindow(Clone)", first.Substring(0, first.IndexOf("scene Viewer")));

				var second = game.Run("frames 150", "scene");
				Assert.DoesNotContain("UIGdprWindow(Clone)", second);
				Assert.Contains("scene MainMenu", second);
			}
		}

		// The start copies the remote settings into GameConfig by name: unknown names are left out, a value that does not
		// read as the setting's type gives the caller's default.
		[Fact]
		public void RemoteSettingsAreCopiedByNameAndReadAsTheirType()
		{
			var config = UnityEngine.ScriptableObject.CreateInstance<GameConfig>();
			config.RemoteConfigs = new GameDictionaries.RemoteConfigDictionary();
			config.SetRemoteConfigValue("complete_images_for_unlock_music", "4");
			config.SetRemoteConfigValue("images_before_show_hat_window", "many");
			config.SetRemoteConfigValue("no_such_setting", "1");

			Assert.Equal(4, config.CompleteImagesForUnlockMusic);
			Assert.Equal(3, config.GetRemoteConfigValue(GameEnums.RemoteConfigs.images_before_show_hat_window, 3));
			Assert.Equal(2, config.RemoteConfigs.Count);
		}
	}
}
