/*
 * A Cell is one grid square of the level. It holds a base terrain type plus indexes into
 * DynamicItem.items for one solid and for four liquid slots, where -1 marks an empty slot. The
 * constructor asks DynamicItem to create those items. Update either strips items from terrain
 * cells or forwards Update to the items in an empty cell, and Destroy and ResetStartPosCell clear
 * the slots. Discovered fades from 0 to 1 as the main character comes near, and RealPosInLevel
 * turns the stored position into level coordinates for the current gravity.
 */
using Maximinus;
using Microsoft.Xna.Framework;
using System;
using Threading = Maximinus.Threading;
using BoulderDataTypes;

namespace Boulder
{
	public class Cell
	{
		public BaseType BaseType;   // current shape of the cell
		/// <summary>
		/// Index into DynamicItem.items of the solid occupying this cell, or -1 when there is none.
		/// </summary>
		public int SolidIndex;

		/// <summary>
		/// 2x2 grid of liquid slots, each an index into DynamicItem.items or -1; NbLiquids counts
		/// the filled slots and is adjusted wherever a slot changes.
		/// </summary>
		public int[,] LiquidIndexes;

		readonly Point Pos;

		public readonly Rectangle SourceRectangleOfMinableBaseType;

		/// <summary>
		/// Discovery amount from 0 (unseen) to 1 (fully seen); Update only ever raises it.
		/// </summary>
		public float Discovered = 0;

        public bool IsInRangeOfTntExplosion = false;
        public bool IsInRangeOfRPGExplosion = false;

        public int NbLiquids = 0;

		static readonly Vector2 discoverRange = new Vector2(16, 20);

		public float Scale = 1;

		public Cell ElevatorCellNext = null;
		public Cell ElevatorCellPrevious = null;

		/// <summary>
		/// true returns the previous elevator cell in the chain, false the next.
		/// </summary>
		public Cell ElevatorCell(bool searchDir)
		{
			return searchDir ? ElevatorCellPrevious : ElevatorCellNext;
		}

		#region init

		public Cell(int X, int Y, CellInfo info)
		{
			this.BaseType = info.BaseType;
			Pos = new Point(X, Y);

			SolidIndex = DynamicItem.NewSolid(this, info.SolidType, Pos);
			LiquidIndexes = DynamicItem.NewLiquids(this, info.LiquidTypes, Pos, out NbLiquids);

			Discovered = 0;
			IsInRangeOfTntExplosion = false;
            IsInRangeOfRPGExplosion = false;

			Scale = 1;

			if (!IsMinable)
			{
				SourceRectangleOfMinableBaseType = Rectangle.Empty;
			}

		}
			
		#endregion

		#region General Methods

		public bool IsMinable
		{
			get
			{
				return BaseType != BaseType.None && BaseType != BaseType.Unbreakable && BaseType!=BaseType.Elevator;
			}
		}

		public bool CanReceiveNewSolid
		{
			get
			{
				return BaseType == BaseType.None && SolidIndex == -1;
			}
		}

		public bool CanReceiveNewLiquid(int subX, int subY)
		{
			return BaseType == BaseType.None && LiquidIndexes[subX, subY] == -1;
		}

		public Point RealPosInLevel
		{
			get
			{
				Point ret = Point.Zero;
				if (this == Level.OutOfBorderCell)
					return Pos;

				// Rotates the stored position into level coordinates. Example for Right with
				// DataSize (50,30) and Pos (3,7): (30-1-7, 3) = (22,3).
				switch (Level.Instance.DynamicGrav)
				{
					case Level.DynamicGravity.Down:
						ret = Pos;
						break;

					case Level.DynamicGravity.Right:
						ret = new Point(Level.Instance.DataSize.Y - 1 - Pos.Y, Pos.X);
						break;

					case Level.DynamicGravity.Left:
						ret = new Point(Pos.Y, Level.Instance.DataSize.X - 1 - Pos.X);
						break;

					case Level.DynamicGravity.Up:
						ret = new Point(Level.Instance.DataSize.X - 1 - Pos.X, Level.Instance.DataSize.Y - 1 - Pos.Y);
						break;

					default:
						ret = RealPosInLevel;
						break;
				}
				return ret;
			}
		}

		#endregion

		/// <summary>
		/// Mines the cell through Level when it is minable, then drops water from the liquid slots
		/// (lava too when killLava is set) while keeping NbLiquids in step, then clears the solid
		/// index.
		/// </summary>
		public void Destroy(bool collectMinerals, bool killLava)
		{
			if (IsMinable)
			{
				Level.Instance.MineCell(RealPosInLevel, collectMinerals, false);
			}

			try
			{  // catch exception due to multithreading and LiquidIndexes
				for (int i = 0; i < 2; i++)
				{
					for (int j = 0; j < 2; j++)
					{
						int index = LiquidIndexes[i, j];
						if (index != -1)
						{
							var type = DynamicItem.items[index].LiquidType;
							if (type == LiquidType.Water ||
								(killLava && type == LiquidType.Lava))
							{
								LiquidIndexes[i, j] = -1;
								NbLiquids--;
							}
						}
					}
				}

			}
			catch (Exception) { };

			if (SolidIndex != -1)
			{
				SolidIndex = -1;
				return;
			}
		}

		public void Update(int updateThreadID)
		{
			// Discovery only advances while the character is alive, the world rotation has
			// finished and the character is within range.
			if (Statics.mainChar.Alive && Discovered < 1 && WorldRotator.LaunchRatio == 1f &&
				Math.Abs(RealPosInLevel.X - Statics.mainChar.PosLevel.X) < discoverRange.Y &&
				Math.Abs(RealPosInLevel.Y - Statics.mainChar.PosLevel.Y) < discoverRange.Y)
			{
				var dist = Vector2.Distance(Maximinus.Utils.PointToVec2(Statics.mainChar.PosLevel), Maximinus.Utils.PointToVec2(RealPosInLevel));
				// Linear falloff between discoverRange.X and .Y: at distance 18 the value is 1 -
				// (18-16)/(20-16) = 0.5, and 16 or closer gives 1 or more, which is clamped next.
				// Math.Max stops discovery from dropping as the character walks away.
				Discovered = Math.Max(Discovered, 1 - (dist - discoverRange.X) / (discoverRange.Y - discoverRange.X));
				Discovered = Maximinus.Utils.clampRatio(Discovered);
			}

			// Cells with terrain never update items; soil, coal and unbreakable cells also drop
			// any solid or liquid indexes and let Scale grow back toward 1.
			if (BaseType != BaseType.None)
			{
				if (BaseType == BaseType.Soil || BaseType == BaseType.Coal || BaseType == BaseType.Unbreakable)
				{
					if (SolidIndex != -1)
						SolidIndex = -1;

					if (NbLiquids != 0)
					{
						NbLiquids = 0;
						for (int i = 0; i < 2; ++i)
							for (int j = 0; j < 2; ++j)
								LiquidIndexes[i, j] = -1;
					}

					if (Scale < 1)
						Scale = Maximinus.Utils.incrementRatio(Scale, 30);
				}
				return;
			}

			{
				// Only empty cells drive their solid and liquid items.
				var index = SolidIndex;
				if (index != -1)
				{
					DynamicItem.items[index].Update();
				}

				if (NbLiquids > 0)
				{
					for (int i = 0; i < 2; ++i)
					{
						for (int j = 0; j < 2; ++j)
						{
							int currentIndex = LiquidIndexes[i, j];
							if (currentIndex != -1)
							{
								DynamicItem.items[currentIndex].Update();
							}
						}
					}
				}
			}
		}
			
		/// <summary>
		/// Returns the cell to a start state taken from cellInfo (BaseType.None when null), with
		/// every solid and liquid slot emptied.
		/// </summary>
		public void ResetStartPosCell(Cell cellInfo)
		{
			if (BaseType == BaseType.Elevator)
			{
				// An elevator cell first unlinks itself from its neighbours, but only where their
				// link still points back to this cell.
				if (ElevatorCellNext != null && ElevatorCellNext.ElevatorCellPrevious == this)
					ElevatorCellNext.ElevatorCellPrevious = null;
				if (ElevatorCellPrevious != null && ElevatorCellPrevious.ElevatorCellNext == this)
					ElevatorCellPrevious.ElevatorCellNext = null;
			}

			BaseType = cellInfo == null ? BaseType.None : cellInfo.BaseType;
			SolidIndex = -1;
			for (int i = 0; i < 2; ++i)
				for (int j = 0; j < 2; ++j)
					LiquidIndexes[i, j] = -1;
			NbLiquids = 0;
		}
	}

}
