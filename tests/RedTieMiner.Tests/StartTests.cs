using Boulder;
using Maximinus;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RedTieMiner.Tests
{
	public class StartTests
	{
		[Fact]
		public void TitleScreenWaitsForAThenTheMainMenuSlidesIn()
		{
			Play.Until(() => MaximinusGame.SplashScreenFinished(Main.splashStareTime, Main.splashTransitionTime), 400);
			Assert.Equal(1280, Play.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
			Assert.Equal(720, Play.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
			Play.Press(Keys.A);
			Assert.True(Statics.input.PadIndexFound);
			Play.Until(() => Menus.MainMenu.Transition.Transition == 1, 100);
		}
	}
}
