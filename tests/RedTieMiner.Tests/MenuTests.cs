/*
 * Drives the menus with keyboard input through the Play harness and checks which menu is shown,
 * where its pointer stands and where each choice leads. Selection reads a menu's private selection
 * field by reflection, and Choose moves the pointer down a given number of times, then confirms
 * with A. Every test first brings the one shared game to a known point with Play.ToMainMenu,
 * Play.ToLevel or Play.Start. This matters because tests run one after another on the same game.
 * Shared values a test relies on, such as the unlocked level count, are set by the test itself,
 * and the exit flag is cleared after use.
 */
using System.Collections;
using Boulder;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RedTieMiner.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// The index counts from the top item; the main menu test expects 0 right after arriving
		/// there.
		/// </summary>
		static int Selection(Menus menu)
		{
			return (int)Play.Field(menu, "selection");
		}

		/// <summary>
		/// Each Down goes through Play.Press (3 frames held, 3 released) and is followed by 10 more
		/// frames before the next one. With downs at 0, only A is pressed, which confirms the item
		/// already selected.
		/// </summary>
		static void Choose(int downs)
		{
			for (int i = 0; i < downs; i++)
			{
				Play.Press(Keys.Down);
				Play.Frames(10);
			}
			Play.Press(Keys.A);
		}

		[Fact]
		public void MainMenuMovesThePointerShowsCreditsAndAsksBeforeQuitting()
		{
			Play.ToMainMenu();
			Assert.Equal(0, Selection(Menus.MainMenu));
			// One step down from the top item opens the credits, which replace the main menu.
			Choose(1);
			Assert.True(Menus.Credits.Transition.Shown);
			Assert.False(Menus.MainMenu.Transition.Shown);
			Play.Press(Keys.B);
			Assert.False(Menus.Credits.Transition.Shown);
			// B hides the credits at once, but the main menu fades back in. Keys are only sent
			// once its transition reaches 1.
			Play.Until(() => Menus.MainMenu.Transition.Transition == 1, 100);
			Play.Press(Keys.Escape);
			Assert.True(Menus.ConfirmQuit.Transition.Shown);
			// In the quit dialog the second item cancels. After the next Escape, A on the first
			// item asks the game to exit.
			Choose(1);
			Assert.False(Menus.ConfirmQuit.Transition.Shown);
			Play.Until(() => Menus.MainMenu.Transition.Transition == 1, 100);
			Play.Press(Keys.Escape);
			Play.Press(Keys.A);
			// Confirming the quit sets the framework Game's private _shouldExit flag. Both that
			// flag and _suppressDraw are cleared so the same game can keep running for the tests
			// that follow.
			Assert.True((bool)typeof(Game).GetField("_shouldExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Play.Game));
			typeof(Game).GetField("_shouldExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Play.Game, false);
			typeof(Game).GetField("_suppressDraw", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Play.Game, false);
			Menus.ConfirmQuit.Transition.Shown = false;
		}

		[Fact]
		public void FirstPlayGoesToTheIntroLaterPlayToTheLevelChoice()
		{
			// With no level unlocked, A on the main menu loads the intro. With 2 unlocked, it
			// opens the level choice, and A there loads level 2.
			Progression.NumberOfUnlockedLevels = 0;
			Play.ToMainMenu();
			Play.Press(Keys.A);
			// 900 frames is 15 seconds of game time at 60 frames a second.
			Play.Until(() => Level.Instance != null && Level.Instance.Loaded, 900);
			Assert.True(Level.IsIntro);
			Progression.NumberOfUnlockedLevels = 2;
			Play.ToMainMenu();
			Play.Press(Keys.A);
			Assert.True(Menus.ChooseLevel.Transition.Shown);
			Play.Press(Keys.A);
			Play.Until(() => Level.Instance != null && Level.Instance.Loaded, 900);
			Assert.Equal(2, Level.Instance.LevelNumber);
		}

		[Fact]
		public void LevelChoiceLocksTheLevelsNotYetUnlocked()
		{
			Play.Start();
			// Items are stored in reverse level order: level n sits at items[5 - n]. Every level
			// up to the unlocked count is selectable, and the pointer starts on the highest one.
			// For example, with 2 unlocked, levels 0 to 2 are selectable and the selection is 5 -
			// 2 = 3, which is level 2.
			foreach (int unlocked in new[] { 0, 2, 4 })
			{
				Progression.NumberOfUnlockedLevels = unlocked;
				Menus.ChooseLevel.Enable();
				IList items = (IList)Play.Field(Menus.ChooseLevel, "Items");
				for (int level = 0; level < 5; level++)
				{
					Assert.Equal(level <= unlocked, (bool)Play.Field(items[5 - level], "Selectable"));
				}
				Assert.Equal(5 - unlocked, Selection(Menus.ChooseLevel));
				// Enable is called directly rather than through input, so the menu is hidden by
				// hand before the next round.
				Menus.ChooseLevel.Transition.Shown = false;
			}
		}

		[Fact]
		public void PauseResumesRestartsAndLeavesToTheMainMenu()
		{
			Play.ToLevel(1);
			// Enter opens the pause menu and stops gameplay updates. A on its top item resumes.
			Play.Press(Keys.Enter);
			Assert.True(Menus.Pause.Transition.Shown);
			Assert.False(Statics.UpdateGameplay);
			Play.Press(Keys.A);
			Assert.False(Menus.Pause.Transition.Shown);
			Play.Press(Keys.Enter);
			// The third pause item opens the restart confirmation, whose second item cancels. Its
			// first item, chosen below with a plain A, restarts the level.
			Choose(2);
			Assert.True(Menus.ConfirmRestartLevel.Transition.Shown);
			Choose(1);
			Assert.False(Menus.ConfirmRestartLevel.Transition.Shown);
			// A restart creates a new Level object for the same level number, so the wait below
			// compares references.
			Level before = Level.Instance;
			Play.Press(Keys.Enter);
			Choose(2);
			Play.Press(Keys.A);
			Play.Until(() => Level.Instance != before && Level.Instance.Loaded, 600);
			Assert.Equal(1, Level.Instance.LevelNumber);
			Play.Until(() => Statics.UpdateGameplay, 200);
			Play.Press(Keys.Enter);
			// The fourth pause item leaves the level; the level is cleared and the main menu comes
			// back.
			Choose(3);
			Play.Until(() => Level.Instance == null && Menus.MainMenu.Transition.Shown, 300);
		}

		[Fact]
		public void ReachingTheEndDoorCongratulatesUnlocksAndLeadsOnUntilTheLastLevel()
		{
			// Setting the unlocked count to 0 shows that reaching level 3's end door raises it to
			// 4. The teleport target is 16 units below DoorEndPos.
			Progression.NumberOfUnlockedLevels = 0;
			Play.ToLevel(3);
			Statics.mainChar.Money = 5400;
			Statics.mainChar.PositionChangeTeleport = SpecialItem.DoorEndPos + Vector2.UnitY * 16;
			Play.Until(() => Menus.EndLevel.Transition.Shown, 30);
			Assert.Equal(4, Progression.NumberOfUnlockedLevels);
			Play.Press(Keys.A);
			Play.Until(() => Level.Instance.Loaded && Level.Instance.LevelNumber == 4 && Statics.UpdateGameplay, 900);
			// The money set before level 3 is carried into level 4 unchanged.
			Assert.Equal(5400, Statics.mainChar.Money);
			Statics.mainChar.PositionChangeTeleport = SpecialItem.DoorEndPos + Vector2.UnitY * 16;
			// Level 4's end door shows the last-level screen instead, and A there returns to the
			// main menu.
			Play.Until(() => Menus.EndLastLevel.Transition.Shown, 30);
			Assert.Equal(5, Progression.NumberOfUnlockedLevels);
			Play.Press(Keys.A);
			Play.Until(() => Level.Instance == null && Menus.MainMenu.Transition.Shown, 300);
		}
	}
}
