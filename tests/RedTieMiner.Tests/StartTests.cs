/*
 * Runs the game frame by frame to check that, after the splash screen, the back buffer is 1280x720
 * and the main menu stays hidden until A is pressed, then slides in.
 */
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
			// Resets the shared input and menu state so the title screen waits for a press again.
			if (Statics.input.PadIndexFound)
			{
				Play.ToMainMenu();
				typeof(InputV3).GetProperty("PadIndexFound").SetValue(Statics.input, false);
				Menus.MainMenu.Transition.Shown = false;
			}
			Play.Until(() => MaximinusGame.SplashScreenFinished(Main.splashStareTime, Main.splashTransitionTime), 600);
			Assert.Equal(1280, Play.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
			Assert.Equal(720, Play.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
			Play.Frames(10);
			Assert.False(Menus.MainMenu.Transition.Shown);
			Play.Press(Keys.A);
			// The A key press is what sets the pad index.
			Assert.True(Statics.input.PadIndexFound);
			Play.Until(() => Menus.MainMenu.Transition.Transition == 1, 100);
		}
	}
}
