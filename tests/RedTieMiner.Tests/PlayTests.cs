/*
 * Plays whole scenes through the Play harness: the intro, loading a level, running, jumping and
 * mining, death by boulder, water and lava, respawning after a death, and the map. State reads the
 * character's private mainState by reflection. TeleportTo moves the miner by setting
 * PositionChangeTeleport, and the tests then step frames until the effect shows. Scenes are set up
 * by writing cell types and solids straight into the loaded level. The tests therefore rely on
 * specific cells around the miner rather than on walking there.
 */
using Boulder;
using BoulderDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RedTieMiner.Tests
{
	public class PlayTests
	{
		static Character.MainState State { get { return (Character.MainState)Play.Field(Statics.mainChar, "mainState"); } }

		/// <summary>
		/// Converts a cell coordinate to x * 40 + 20 and y * 40 + 20. For example, cell (35, 30)
		/// becomes the position (1420, 1220).
		/// </summary>
		static void TeleportTo(int x, int y)
		{
			Statics.mainChar.PositionChangeTeleport = new Vector2(x * 40 + 20, y * 40 + 20);
		}

		[Fact]
		public void IntroRingsTheMinerAnswersAndBSkipsToLevelZero()
		{
			// Level -2 is the intro. Dropping the first intro miner at (20, 20) kills him within
			// 10 frames, and the level's death count stays the same afterwards.
			Play.ToLevel(-2);
			Assert.True(Level.IsIntro);
			Character miner = Intro.IntroMiners[0];
			miner.PositionChangeTeleport = new Vector2(20, 20);
			Play.Until(() => !miner.Alive, 10);
			int deaths = Level.Instance.DeathCount;
			Play.Frames(5);
			Assert.Equal(deaths, Level.Instance.DeathCount);
			Play.Until(() => Intro.PhoneRinging, 300);
			// Once the phone rings, the miner walks left to answer it, so his X afterwards is
			// smaller than when the ringing started.
			float x = Statics.mainChar.Position.X;
			Play.Until(() => Intro.phoneAnswered, 600);
			Assert.True(Statics.mainChar.Position.X < x);
			Play.Until(() => Intro.PhoneDialogChange.Transition > 0, 100);
			// After the phone dialog starts showing, the player and the second intro miner are
			// both killed. B then skips the intro and loads level 0.
			Statics.mainChar.KillBloodExplosion();
			miner = Intro.IntroMiners[1];
			miner.PositionChangeTeleport = new Vector2(20, 20);
			Play.Until(() => !miner.Alive, 10);
			Play.Press(Keys.B);
			Play.Until(() => !Level.IsIntro && Level.Instance.Loaded, 900);
			Assert.Equal(0, Level.Instance.LevelNumber);
		}

		[Fact]
		public void LoadingFadesToBlackShowsTheNameAndBarThenFadesIn()
		{
			Play.ToLevel(0);
			Level before = Level.Instance;
			// Starting the load from a running level fills the level name text at once, before any
			// frame runs.
			Menus.DeferredLoadAndStartLevel(1, Menus.MainMenu);
			Assert.Equal("LEVEL   -4", Menus.LevelNameStringBuilder.ToString());
			// The fade to black and the load bar both reach 1 before the new level appears, and
			// both return to 0 after it has loaded.
			Play.Until(() => Main.fadeToBlackChange.Transition == 1 && Main.loadBarChange.Transition == 1, 200);
			Play.Until(() => Level.Instance != before && Level.Instance.Loaded, 600);
			Assert.Equal(1, Level.Instance.LevelNumber);
			Play.Until(() => Main.fadeToBlackChange.Transition == 0 && Main.loadBarChange.Transition == 0, 200);
		}

		[Fact]
		public void TheMinerRunsJumpsAndMinesInEachDirection()
		{
			Play.ToLevel(0);
			Vector2 start = Statics.mainChar.Position;
			// Holding Left for 15 frames moves the miner left. A then lifts him more than 5 units
			// above his start within the 6 frames of the press.
			Play.HoldFor(Keys.Left, 15);
			Assert.True(Statics.mainChar.Position.X < start.X);
			Play.Until(() => Statics.mainChar.HasFeetOnTheGround, 60);
			Point p = Statics.mainChar.PosLevel;
			Play.Press(Keys.A);
			Assert.True(Statics.mainChar.Position.Y < start.Y - 5);
			Play.Until(() => Statics.mainChar.HasFeetOnTheGround, 100);
			Play.Until(() => CameraBoulder.Instance.Focus.X < start.X, 100);
			// The cell the miner jumped from is marked as discovered after he has been there.
			Assert.True(Level.Instance.GetCell(p).Discovered > 0);
			foreach (Keys key in new[] { Keys.Left, Keys.Up, Keys.Down })
			{
				// Left picks the cell to the left; Up and Down change Y by -1 and +1, so Y grows
				// downward.
				Point cell = key == Keys.Left ? new Point(p.X - 1, p.Y) : new Point(p.X, p.Y + (key == Keys.Up ? -1 : 1));
				Level.Instance.GetCell(cell).BaseType = BaseType.Soil;
				Play.Hold(key);
				// Holding a direction while pressing X mines the neighbour on that side; each
				// placed Soil cell ends up empty.
				Play.Press(Keys.X);
				Play.Frames(20);
				Play.Release(key);
				Assert.Equal(BaseType.None, Level.Instance.GetCell(cell).BaseType);
				Play.Until(() => Statics.mainChar.HasFeetOnTheGround, 100);
				p = Statics.mainChar.PosLevel;
			}
			// An Unbreakable cell to the right is left as it is after the same mining input.
			Level.Instance.GetCell(p.X + 1, p.Y).BaseType = BaseType.Unbreakable;
			Play.Hold(Keys.Right);
			Play.Press(Keys.X);
			Play.Frames(20);
			Play.Release(Keys.Right);
			Assert.Equal(BaseType.Unbreakable, Level.Instance.GetCell(p.X + 1, p.Y).BaseType);
		}

		[Fact]
		public void BouldersCrushWaterDrownsLavaBurns()
		{
			Play.ToLevel(0);
			Point p = Statics.mainChar.PosLevel;
			Cell above = Level.Instance.GetCell(p.X, p.Y - 3);
			// A boulder created three cells above the miner falls on him and kills him by
			// crushing.
			above.SolidIndex = DynamicItem.NewSolid(above, SolidType.Boulder, new Point(p.X, p.Y - 3));
			Play.Until(() => !Statics.mainChar.Alive, 200);
			Assert.Equal(Character.MainState.Crushed, State);
			// Reset brings the miner back to life between the three deaths. Cell (35, 30) of level
			// 0 is water, where the remaining oxygen drops frame by frame.
			Statics.mainChar.Reset();
			TeleportTo(35, 30);
			Play.Until(() => Statics.mainChar.swimTransition.Shown, 60);
			float oxygen = Statics.mainChar.oxygenRemaining;
			Play.Frames(10);
			Assert.True(Statics.mainChar.oxygenRemaining < oxygen);
			// Forcing the oxygen down to 0.02 makes the miner drown within 60 frames.
			Statics.mainChar.oxygenRemaining = 0.02f;
			Play.Until(() => !Statics.mainChar.Alive, 60);
			Assert.Equal(Character.MainState.Drowning, State);
			Statics.mainChar.Reset();
			// Cell (43, 23) of level 0 kills the miner by burning.
			TeleportTo(43, 23);
			Play.Until(() => !Statics.mainChar.Alive, 60);
			Assert.Equal(Character.MainState.Burnt, State);
		}

		[Fact]
		public void DeathIsCountedAndARestartsAtTheStart()
		{
			Play.ToLevel(0);
			Vector2 start = Statics.mainChar.Position;
			Play.HoldFor(Keys.Right, 10);
			// Enter opens the pause menu, and Down then A picks its second item. This kills the
			// miner and counts one death.
			Play.Press(Keys.Enter);
			Play.Press(Keys.Down);
			Play.Press(Keys.A);
			Assert.False(Statics.mainChar.Alive);
			Assert.Equal(1, Level.Instance.DeathCount);
			// An A pressed right after the death does not respawn him. After 120 frames it does,
			// at the start X, and the death count stays at 1.
			Play.Press(Keys.A);
			Assert.False(Statics.mainChar.Alive);
			Play.Frames(120);
			Play.Press(Keys.A);
			Assert.True(Statics.mainChar.Alive);
			Assert.Equal(start.X, Statics.mainChar.Position.X);
			Assert.Equal(1, Level.Instance.DeathCount);
		}

		[Fact]
		public void MapUnrollsZoomsPansCentresAndCloses()
		{
			Play.ToLevel(0);
			// Q opens the map. The test waits until its texture is ready and its transition is
			// fully in before reading the zoom.
			Play.Press(Keys.Q);
			Assert.True(Map.Instance.Shown);
			Play.Until(() => (bool)Play.Field(Map.Instance, "textureReady") && Map.Instance.Transition == 1, 100);
			int zoom = (int)Play.Field(Map.Instance, "zoomWidth");
			// Holding C for 10 frames narrows zoomWidth, and holding Z for 2 frames widens it
			// again.
			Play.HoldFor(Keys.C, 10);
			Assert.True((int)Play.Field(Map.Instance, "zoomWidth") < zoom);
			zoom = (int)Play.Field(Map.Instance, "zoomWidth");
			Play.HoldFor(Keys.Z, 2);
			Assert.True((int)Play.Field(Map.Instance, "zoomWidth") > zoom);
			Point focus = (Point)Play.Field(Map.Instance, "focus");
			// Holding Right for 40 frames pans the focus far enough that the miner's cell leaves
			// the shown source rectangle. A recentres the view on him.
			Play.HoldFor(Keys.Right, 40);
			Assert.True(((Point)Play.Field(Map.Instance, "focus")).X > focus.X);
			Assert.False(((Rectangle)Play.Field(Map.Instance, "texSrcRect")).Contains(Statics.mainChar.PosLevel));
			Play.Press(Keys.A);
			Play.Until(() => ((Rectangle)Play.Field(Map.Instance, "texSrcRect")).Contains(Statics.mainChar.PosLevel), 100);
			Play.Frames(20);
			// Q closes the map, and gameplay updates resume once it is fully out.
			Play.Press(Keys.Q);
			Play.Until(() => !Map.Instance.Shown && Map.Instance.Transition == 0, 100);
			Assert.True(Statics.UpdateGameplay);
		}
	}
}
