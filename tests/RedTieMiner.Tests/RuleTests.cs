/*
 * Checks game rules mostly on data rather than through input: cell lookup under each gravity,
 * explosion reach, which cells can be mined, boulders, liquids, tool rate of fire, shop prices and
 * trial limits, mining pay and map colours. At, PutLiquid and PutBoulder write straight into cells
 * of level 0, loaded or reused by Play.InLevel, and the game's own frame updates then act on them.
 * Tests that change shared state such as gravity, a tool's rate of fire, the trial flag or money
 * restore it in finally blocks, because every test uses the same game.
 */
using System;
using System.Reflection;
using Boulder;
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RedTieMiner.Tests
{
	public class RuleTests
	{
		static Cell At(int x, int y)
		{
			return Level.Instance.GetCell(x, y);
		}

		/// <summary>
		/// A CellInfo with no base and no solid is built only to get the liquid types for the given
		/// type. NewLiquids writes the liquid count into cell.NbLiquids through out.
		/// </summary>
		static void PutLiquid(int x, int y, LiquidType type)
		{
			Cell cell = At(x, y);
			cell.LiquidIndexes = DynamicItem.NewLiquids(cell, new CellInfo(BaseType.None, SolidType.None, type).LiquidTypes, new Point(x, y), out cell.NbLiquids);
		}

		/// <summary>
		/// Replaces the cell's solid index directly, without asking CanReceiveNewSolid first.
		/// </summary>
		static void PutBoulder(int x, int y)
		{
			Cell cell = At(x, y);
			cell.SolidIndex = DynamicItem.NewSolid(cell, SolidType.Boulder, new Point(x, y));
		}

		[Fact]
		public void GetCellTurnsWithGravityAndAnswersUnbreakableOutOfBounds()
		{
			Play.InLevel(0);
			// Cells is the stored grid. GetCell(x, y) maps into it according to the gravity, for a
			// 60 by 60 level.
			Cell[,] cells = (Cell[,])Play.Field(Level.Instance, "Cells");
			FieldInfo gravity = typeof(Level).GetField("dynamicGravity", BindingFlags.NonPublic | BindingFlags.Instance);
			try
			{
				foreach (Level.DynamicGravity g in Enum.GetValues(typeof(Level.DynamicGravity)))
				{
					gravity.SetValue(Level.Instance, g);
					// For the lookup (3, 5): Down reads cells[3, 5], Right reads cells[5, 56], Up
					// reads cells[56, 54], and Left reads cells[54, 3]. In every case the cell
					// reports (3, 5) as its real position.
					Cell expected = g == Level.DynamicGravity.Down ? cells[3, 5] : g == Level.DynamicGravity.Right ? cells[5, 59 - 3] : g == Level.DynamicGravity.Up ? cells[59 - 3, 59 - 5] : cells[59 - 5, 3];
					Assert.Same(expected, Level.Instance.GetCell(3, 5));
					Assert.Equal(new Point(3, 5), expected.RealPosInLevel);
					// Coordinates 0 to 59 are inside the level, and 60 or -1 on either axis return
					// the shared out-of-border cell, which is Unbreakable.
					Assert.Same(Level.OutOfBorderCell, Level.Instance.GetCell(60, 0));
					Assert.Same(Level.OutOfBorderCell, Level.Instance.GetCell(0, 60));
					Assert.NotSame(Level.OutOfBorderCell, Level.Instance.GetCell(59, 59));
					Assert.Same(Level.OutOfBorderCell, Level.Instance.GetCell(0, -1));
				}
				Assert.Equal(BaseType.Unbreakable, Level.OutOfBorderCell.BaseType);
			}
			finally
			{
				// Gravity goes back to Down even if an assertion fails.
				gravity.SetValue(Level.Instance, Level.DynamicGravity.Down);
			}
		}

		[Fact]
		public void ExplosionReachesCellsWithinTheRadiusLessATenth()
		{
			Play.InLevel(0);
			Point centre = new Point(20, 20);
			// From the centre (20, 20), (21, 21) lies about 1.41 away and is reached with radius
			// 2. (22, 20) lies exactly 2 away and is not reached with radius 2, but it is reached
			// with 2.11.
			Assert.True(Level.ExplosionTest(20, 20, centre, 2));
			Assert.True(Level.ExplosionTest(21, 21, centre, 2));
			Assert.False(Level.ExplosionTest(22, 20, centre, 2));
			Assert.True(Level.ExplosionTest(22, 20, centre, 2.11f));
			// (-1, 0) lies only 1 from (0, 0) but is outside the level, so it is not reached even
			// with radius 3.
			Assert.False(Level.ExplosionTest(-1, 0, new Point(0, 0), 3));
		}

		[Fact]
		public void CellsAreMinableUnlessEmptyUnbreakableOrElevatorAndTakeSolidsOnlyWhenEmpty()
		{
			Play.InLevel(0);
			Cell cell = At(30, 3);
			// Every BaseType value is tried on one cell. Only None takes a new solid, and a
			// boulder placed there makes it refuse the next one.
			foreach (BaseType type in Enum.GetValues(typeof(BaseType)))
			{
				cell.BaseType = type;
				Assert.Equal(type != BaseType.None && type != BaseType.Unbreakable && type != BaseType.Elevator, cell.IsMinable);
				Assert.Equal(type == BaseType.None, cell.CanReceiveNewSolid);
			}
			PutBoulder(30, 3);
			Assert.False(cell.CanReceiveNewSolid);
		}

		[Fact]
		public void BouldersFallAndRollLiquidsFlowAndLavaMeetingWaterTurnsToCoal()
		{
			Play.InLevel(0);
			// Builds an empty strip from x 20 to 35 and y 40 to 43 with a soil floor at y 44.
			for (int x = 20; x < 36; x++)
			{
				for (int y = 40; y < 45; y++)
				{
					At(x, y).BaseType = y == 44 ? BaseType.Soil : BaseType.None;
				}
			}
			PutBoulder(21, 40);
			PutBoulder(30, 43);
			// Two boulders are stacked at x 30. Later the upper one is gone from y 42 and a
			// boulder sits at x 29 or 31, beside the one below.
			PutBoulder(30, 42);
			PutLiquid(25, 40, LiquidType.Water);
			PutLiquid(34, 43, LiquidType.Lava);
			PutLiquid(35, 43, LiquidType.Water);
			Play.Frames(5);
			// Lava next to water turns its cell into Coal within 5 frames.
			Assert.Equal(BaseType.Coal, At(34, 43).BaseType);
			Play.Until(() => At(21, 43).SolidIndex != -1, 100);
			Assert.Equal(-1, At(21, 40).SolidIndex);
			Assert.True(At(29, 43).SolidIndex != -1 || At(31, 43).SolidIndex != -1);
			Assert.Equal(-1, At(30, 42).SolidIndex);
			// Water dropped at y 40 reaches the floor row, leaves its start cell, and then spreads
			// to a side.
			Play.Until(() => At(25, 43).NbLiquids > 0 && At(25, 40).NbLiquids == 0, 100);
			Play.Until(() => At(24, 43).NbLiquids > 0 || At(26, 43).NbLiquids > 0, 60);
		}

		[Fact]
		public void RateOfFireDiscreteNeedsARatioContinuousWaitsToRefillAfterRunningLow()
		{
			Play.Start();
			Tool.RateOfFire discrete = Tool.Tools[(int)Tool.ID.RPG].rateOfFire, continuous = Tool.Tools[(int)Tool.ID.JetPack].rateOfFire;
			try
			{
				// After Reset, the RPG can still fire following two shots but not after a third.
				discrete.Reset();
				discrete.Shoot();
				discrete.Shoot();
				Assert.True(discrete.CanShoot(false));
				discrete.Shoot();
				Assert.False(discrete.CanShoot(false));
				continuous.Reset();
				// The jet pack can still fire when its gauge is down to 0.1. Forcing its private
				// previous ratio to 0.05 makes it refuse, which shows that once it has run low it
				// waits to refill.
				while (continuous.RatioCurrent > 0.1f)
				{
					continuous.Shoot();
				}
				Assert.True(continuous.CanShoot(false));
				typeof(Tool.RateOfFire).GetField("ratioPrevious", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(continuous, 0.05f);
				Assert.False(continuous.CanShoot(false));
			}
			finally
			{
				// The tool entries in Tool.Tools are shared by every test, so both gauges are
				// reset.
				discrete.Reset();
				continuous.Reset();
			}
		}

		[Fact]
		public void ShopSellsForThePriceAndTheTrialRefusesThreeTools()
		{
			Play.Start();
			MethodInfo canBuy = typeof(Shop).GetMethod("CanBuy", BindingFlags.NonPublic | BindingFlags.Instance);
			int money = Statics.mainChar.Money;
			try
			{
				foreach (Tool tool in Tool.Tools)
				{
					if (tool.Id == Tool.ID.None)
					{
						continue;
					}
					// CanBuy accepts money equal to the price and refuses one less. In trial mode,
					// only tools after Parachute in Tool.ID are available, and switching the trial
					// off makes every tool available.
					Statics.mainChar.Money = tool.Price;
					Assert.True((bool)canBuy.Invoke(Shop.Instance, new object[] { tool.Id }));
					Statics.mainChar.Money = tool.Price - 1;
					Assert.False((bool)canBuy.Invoke(Shop.Instance, new object[] { tool.Id }));
					Assert.Equal(tool.Id > Tool.ID.Parachute, Main.IsAvailableInTrial((int)tool.Id));
					Trial.IsTrial = false;
					Assert.True(Main.IsAvailableInTrial((int)tool.Id));
					Trial.IsTrial = true;
				}
			}
			finally
			{
				Trial.IsTrial = true;
				Statics.mainChar.Money = money;
			}
		}

		[Fact]
		public void MinedCellsPayTwiceTheirValue()
		{
			Play.ToLevel(0);
			int[] values = CellMineLogic.Instance.Values;
			// The expected contents of the value table, one entry per index.
			Assert.Equal(new[] { 0, 0, 0, 200, 500, 25, 50, 100, 100, 0 }, values);
			Point p = Statics.mainChar.PosLevel;
			int money = Statics.mainChar.Money;
			// A Gold cell put right of the miner is mined with Right held and X pressed. Once the
			// money changes, it has risen by exactly 400.
			At(p.X + 1, p.Y).BaseType = BaseType.Gold;
			Play.Hold(Keys.Right);
			Play.Press(Keys.X);
			Play.Release(Keys.Right);
			Play.Until(() => Statics.mainChar.Money != money, 150);
			Assert.Equal(money + 400, Statics.mainChar.Money);
		}

		[Fact]
		public void MapColoursFollowTheLevelColourCodes()
		{
			Play.Start();
			Assert.Equal(Color.Transparent, Map.BaseColor(BaseType.None));
			Assert.Equal(Color.Transparent, Map.BaseColor(BaseType.Elevator));
			foreach ((BaseType type, Color code) in new[] { (BaseType.Soil, ColorCode.Soil), (BaseType.Gold, ColorCode.Gold), (BaseType.Diam1, ColorCode.Diam1), (BaseType.Diam4, ColorCode.Diam4), (BaseType.Coal, ColorCode.Coal), (BaseType.Unbreakable, new Color(138, 138, 138)) })
			{
				Color c = Map.BaseColor(type);
				// Colours are compared by the summed difference of R, G and B, which must stay
				// under 60. For example, (130, 130, 130) against (138, 138, 138) gives 24.
				Assert.True(Math.Abs(c.R - code.R) + Math.Abs(c.G - code.G) + Math.Abs(c.B - code.B) < 60, type + " " + c);
			}
		}
	}
}
