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
	}
}
