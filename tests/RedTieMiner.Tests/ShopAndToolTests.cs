/*
 * Buys tools in the shop and uses each of them in level 0 through keyboard input. WalkIntoTheShop
 * holds Right until the shop opens, then waits for its transition to finish. MoveTo steps the
 * shop's private selection until it equals a Tool.ID value, so shop items are numbered like the
 * tool IDs. Use equips a tool with ChangeTool and holds B to fire it, and Entity reads a public
 * static field of Boulder.PersistentEntities by reflection. The full-version test sets trial mode
 * back in finally.
 */
using Boulder;
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RedTieMiner.Tests
{
	public class ShopAndToolTests
	{
		static int Selection { get { return (int)Play.Field(Shop.Instance, "selection"); } }

		static void WalkIntoTheShop()
		{
			Play.Hold(Keys.Right);
			Play.Until(() => Shop.Instance.Shown, 200);
			Play.Release(Keys.Right);
			Play.Until(() => Shop.Instance.Transition == 1, 100);
		}

		static void MoveTo(int selection)
		{
			while (Selection != selection)
			{
				// Down is pressed while the target is more than two items ahead, otherwise Right.
				// For example, going from 1 to 5 presses Down, then Right until 5 is reached.
				Play.Press(selection > Selection + 2 ? Keys.Down : Keys.Right);
				Play.Frames(10);
			}
		}

		[Fact]
		public void ShopSellsRefusesAndEquipsTheLastPurchase()
		{
			Play.ToLevel(0);
			WalkIntoTheShop();
			// Level 0 starts with 5000. A on the first item is refused, while the RPG costs 3000
			// and leaves 2000.
			Assert.Equal(5000, Statics.mainChar.Money);
			Play.Press(Keys.A);
			Assert.False(Shop.Instance.IsBought(Tool.ID.Grapplin));
			MoveTo((int)Tool.ID.RPG);
			Play.Press(Keys.A);
			Assert.True(Shop.Instance.IsBought(Tool.ID.RPG));
			Assert.Equal(2000, Statics.mainChar.Money);
			Assert.Equal("- 3000 $", Play.Field(Shop.Instance, "lastPurchase").ToString());
			MoveTo((int)Tool.ID.JetPack);
			Play.Press(Keys.A);
			// The jet pack is refused with 2000 left and the money stays the same. After B closes
			// the shop, the RPG, as the last purchase, is the current tool.
			Assert.False(Shop.Instance.IsBought(Tool.ID.JetPack));
			Assert.Equal(2000, Statics.mainChar.Money);
			Play.Press(Keys.B);
			Assert.False(Shop.Instance.Shown);
			Assert.Equal(Tool.ID.RPG, Tool.Current.Id);
		}

		[Fact]
		public void ToolBagIsEmptyThenEquipsTheToolPickedWhoseGaugeDrainsAndRefills()
		{
			Play.ToLevel(0);
			// With nothing bought yet, holding E opens the tool list showing the empty bag notice.
			Play.Hold(Keys.E);
			Play.Frames(5);
			Assert.True(GUI.ToolList.Instance.Shown);
			Assert.True(GUI.Instance.uiBoxBagIsEmpty.Shown);
			Play.Release(Keys.E);
			Play.Frames(3);
			WalkIntoTheShop();
			MoveTo((int)Tool.ID.RPG);
			Play.Press(Keys.A);
			MoveTo((int)Tool.ID.JetPack);
			Play.Press(Keys.B);
			Tool.ChangeTool(Tool.ID.None);
			Play.Until(() => Statics.UpdateGameplay, 60);
			// With no tool equipped, holding E and Right for 30 frames picks the RPG from the bag.
			Play.Hold(Keys.E);
			Play.Hold(Keys.Right);
			Play.Frames(30);
			Play.Release(Keys.E);
			Play.Release(Keys.Right);
			Play.Frames(2);
			Assert.Equal(Tool.ID.RPG, Tool.Current.Id);
			Play.Until(() => Statics.UpdateGameplay, 100);
			// Firing lowers the RPG's gauge below 1, and it has risen again 10 frames later.
			Play.HoldFor(Keys.B, 5);
			Play.Frames(2);
			float ratio = Tool.Current.rateOfFire.RatioCurrent;
			Assert.True(ratio < 1);
			Play.Frames(10);
			Assert.True(Tool.Current.rateOfFire.RatioCurrent > ratio);
		}

		static Cell At(Point p, int dx, int dy)
		{
			return Level.Instance.GetCell(p.X + dx, p.Y + dy);
		}

		static object Entity(string name)
		{
			return typeof(Tool).Assembly.GetType("Boulder.PersistentEntities").GetField(name).GetValue(null);
		}

		static void Use(Tool.ID id, int frames)
		{
			Tool.ChangeTool(id);
			Play.HoldFor(Keys.B, frames);
		}

		[Fact]
		public void ToolsBlastBuildThrustRefuseToTurnTheWorldNearTheStartLocateTheExitAndLift()
		{
			Play.ToLevel(0);
			// Near the start, the world rotator is refused with a warning and gravity stays Down;
			// the miner then walks left before the next tools.
			Use(Tool.ID.WorldRotator, 5);
			Play.Frames(2);
			Assert.True(GUI.Instance.uiBoxWarningRotation.Shown);
			Assert.Equal(Level.DynamicGravity.Down, Level.Instance.DynamicGrav);
			Play.HoldFor(Keys.Left, 12);
			Play.Until(() => Statics.mainChar.HasFeetOnTheGround, 100);

			Point p = Statics.mainChar.PosLevel;
			// Three empty cells and then soil to the left: the rocket clears the soil four cells
			// away while the miner survives.
			At(p, -1, 0).BaseType = At(p, -2, 0).BaseType = At(p, -3, 0).BaseType = BaseType.None;
			At(p, -4, 0).BaseType = BaseType.Soil;
			Use(Tool.ID.RPG, 5);
			Play.Until(() => At(p, -4, 0).BaseType == BaseType.None, 30);
			Assert.True(Statics.mainChar.Alive);

			At(p, -2, 0).BaseType = BaseType.None;
			// The block creator fills the empty cell two to the left with an Unbreakable block.
			Use(Tool.ID.BlockCreator, 5);
			Play.Frames(2);
			Assert.Equal(BaseType.Unbreakable, At(p, -2, 0).BaseType);

			// Holding B with the jet pack for 20 frames plays its thrust loop, lifts the miner
			// more than 10 units, and uses up part of the gauge.
			float y = Statics.mainChar.Position.Y;
			Tool.ChangeTool(Tool.ID.JetPack);
			Play.Hold(Keys.B);
			Play.Frames(20);
			Assert.True(AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.JetPackThrust]);
			Play.Release(Keys.B);
			Play.Frame();
			Assert.True(Statics.mainChar.Position.Y < y - 10);
			Assert.True(Tool.Current.rateOfFire.RatioCurrent < 1);

			// The exit locator stops gameplay updates and shows the truncated distance from the
			// miner's cell to the end cell. A second B after 40 frames closes it.
			Tool.ChangeTool(Tool.ID.ExitLocator);
			Play.Until(() => Statics.mainChar.HasFeetOnTheGround, 200);
			Play.HoldFor(Keys.B, 5);
			Assert.True(Tool.Current.Transition.Shown);
			Assert.False(Statics.UpdateGameplay);
			Assert.Equal((int)Utils.PointDistance(Statics.mainChar.PosLevel, Level.Instance.EndCell.RealPosInLevel), (int)Play.Field(Tool.Current, "Distance"));
			Play.Frames(40);
			Play.HoldFor(Keys.B, 5);

			Play.Until(() => Statics.UpdateGameplay && Statics.mainChar.HasFeetOnTheGround, 100);
			p = Statics.mainChar.PosLevel;
			// Clears five cells above the miner so the elevator can grow. It fills the cells from
			// one to four above, and after a jump the elevator catches the miner.
			for (int dy = -5; dy < 0; dy++)
			{
				At(p, 0, dy).BaseType = BaseType.None;
			}
			Use(Tool.ID.Elevator, 5);
			Play.Until(() => At(p, 0, -4).BaseType == BaseType.Elevator, 150);
			Assert.Equal(BaseType.Elevator, At(p, 0, -1).BaseType);
			Play.HoldFor(Keys.A, 10);
			Play.Until(() => (bool)Entity("ElevatorHasCatchedCharacter"), 60);
			Assert.True(Statics.mainChar.HasFeetOnTheGround);
		}

		[Fact]
		public void FullVersionToolsPullBlastSlowTheFallAndTurnTheWorld()
		{
			try
			{
				// Full version with 100000 money: every tool from Grapplin to TNT is bought in
				// Tool.ID order.
				Trial.IsTrial = false;
				Play.ToLevel(0);
				Statics.mainChar.Money = 100000;
				WalkIntoTheShop();
				for (Tool.ID id = Tool.ID.Grapplin; id <= Tool.ID.TNT; id++)
				{
					MoveTo((int)id);
					Play.Press(Keys.A);
					Assert.True(Shop.Instance.IsBought(id));
				}
				Play.Press(Keys.B);
				Play.Until(() => Statics.UpdateGameplay && Statics.mainChar.HasFeetOnTheGround, 100);

				// Holding Up while firing the grappling hook pulls the miner upward; B again
				// releases it.
				float y = Statics.mainChar.Position.Y;
				Play.Hold(Keys.Up);
				Use(Tool.ID.Grapplin, 30);
				Play.Release(Keys.Up);
				Play.Until(() => Tool.Current.PullForce.Y < 0, 40);
				Play.Frames(5);
				Assert.True(Statics.mainChar.Position.Y < y);
				Play.HoldFor(Keys.B, 2);
				Play.Until(() => Statics.mainChar.HasFeetOnTheGround, 200);

				// TNT thrown at an empty cell beside soil lights a fuse loop, then clears the soil
				// two cells right and kills the miner.
				Point p = Statics.mainChar.PosLevel;
				At(p, 1, 0).BaseType = BaseType.None;
				At(p, 2, 0).BaseType = BaseType.Soil;
				Use(Tool.ID.TNT, 3);
				Assert.True((bool)Play.Field(Entity("TNT"), "Alive"));
				Play.Frame();
				Assert.True(AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.Fuse]);
				Play.Until(() => !(bool)Play.Field(Entity("TNT"), "Alive"), 300);
				Assert.Equal(BaseType.None, At(p, 2, 0).BaseType);
				Assert.False(Statics.mainChar.Alive);

				// After 125 frames, A respawns him.
				Play.Frames(125);
				Play.Press(Keys.A);
				Play.Until(() => Statics.mainChar.Alive && Statics.mainChar.HasFeetOnTheGround, 200);
				p = Statics.mainChar.PosLevel;
				// Digs a pit three cells wide and five deep under the miner, with soil at the
				// bottom.
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = 1; dy <= 5; dy++)
					{
						At(p, dx, dy).BaseType = BaseType.None;
					}
					At(p, dx, 6).BaseType = BaseType.Soil;
				}
				// Opened once he is falling, the parachute keeps his vertical speed under 3 until
				// he lands. After landing, the tool is no longer launched.
				Tool.ChangeTool(Tool.ID.Parachute);
				Play.Until(() => Statics.mainChar.VelocityY > 1, 30);
				Play.HoldFor(Keys.B, 2);
				Play.Frames(30);
				Assert.False(Statics.mainChar.HasFeetOnTheGround);
				Assert.True(Statics.mainChar.VelocityY < 3);
				Play.Until(() => (bool)Play.Field(Entity("Parachute"), "Alive"), 200);
				Assert.True(Statics.mainChar.HasFeetOnTheGround);
				Assert.False((bool)Play.Field(Tool.Current, "IsCurrentlyLaunched"));

				// Away from the start, the world rotator does change gravity.
				Tool.ChangeTool(Tool.ID.WorldRotator);
				Play.HoldFor(Keys.B, 5);
				Play.Frames(2);
				Assert.NotEqual(Level.DynamicGravity.Down, Level.Instance.DynamicGrav);
				Play.Until(() => Statics.UpdateGameplay, 100);
			}
			finally
			{
				// Trial mode is the default the other tests expect, so it is restored even on
				// failure.
				Trial.IsTrial = true;
			}
		}
	}
}
