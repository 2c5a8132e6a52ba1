/*
 * Holds the current level as a grid of cells, rebuilds it on a background load task from cached
 * level data, and updates it from three worker threads that each take every third column.
 * LoadContent creates those threads and their locks, and LoadData fills the static level data;
 * both have to happen before a Level is constructed, because the load task reads both. GetCell
 * maps a position in the current gravity orientation onto the stored, never-rotated array, and
 * drawing, mining, explosions and updates all read cells through it. Drawing walks the camera's
 * visible rectangle, while updating walks a wider area around it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Maximinus;
using Microsoft.Xna.Framework.Input;
using BoulderDataTypes;
using Maximinus.Threading;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
	/// <summary>
	/// Cells is a 2d array representing the level, each one being 40x40 pixels
	/// Cells are either basic material(dirt, stone...) that cannot be changed, non-solid material (air, fluids) which are containers
	/// dynamics or 'dynamic cells' which are items mined ('gold', 'diamond'...) or other statics (houses, generator, water...)
	/// </summary>
	public class Level
	{
		//========================================

		public static Level Instance = null;
		/// <summary>
		/// LoadData replaces this only when a different level number is asked for, so reloading the
		/// same level reuses it and its converted copy.
		/// </summary>
		private static LevelData levelData = null; //levelData for current level (in Cell, Instance is used to get the original Cell of that level AND of the reset level)
		public const int NbLevels = 5;

		/// <summary>
		/// GetCell returns this one shared instance for any position outside the grid, so callers
		/// can compare against it by reference. Its Unbreakable base makes the outline code treat
		/// the level edge like an unbreakable wall.
		/// </summary>
		public static readonly Cell OutOfBorderCell = new Cell(-1, -1, new CellInfo(BaseType.Unbreakable, SolidType.None, LiquidType.None));

		private static CellInfo[,] resetInfo; //levelData converted. Saved when entering the level for quick reset.

		//========================================

		//threading
		public static ManagedThreadEveryFrame[] UpdateThreads = new ManagedThreadEveryFrame[3];

		#region Threads

		public class UpdateThread
		{
			/// <summary>
			/// One lock per update thread. Each update thread holds its own lock for a whole frame,
			/// and LoadCB takes all three, so no update can run while Cells is being rebuilt.
			/// </summary>
			public static object[] Locks_LevelInstance;
			
			public readonly int ID;
			System.Diagnostics.Stopwatch[] watch;
			
			ManagedThreadEveryFrame myThread { get { return UpdateThreads[ID]; } }

			public UpdateThread(int id)
			{
				ID = id;
				
				watch = new Stopwatch[3];
				for (int i = 0; i < 3; i++)
					watch[i] = new Stopwatch();
				
				Thread.CurrentThread.SetProcessorAffinity(3 + ID);
			}

			public void Callback()
			{
				// Loops for the life of the thread; each pass is one frame for this thread's
				// column slice.
				while (true)
				{					

					//wait for a level to be there and be complete
					if (Level.Instance == null || !Level.Instance.Loaded)
					{
						// Polls every 16 ms until a level exists and LoadCB has set Loaded.
						System.Threading.Thread.Sleep(16);
						continue;
					}
					
					// The lock is held for the update and the sleep that follows, so a load waits
					// until the current frame of this slice has fully ended.
					object myLock = Locks_LevelInstance[ID];
					Monitor.Enter(myLock);
					
					try
					{					
						watch[ID].Reset();
						watch[ID].Start();

						try
						{

							// Instance and Loaded are checked again because they can change
							// between the wait above and taking the lock. Menus and paused
							// gameplay also skip the update.
							if (MaximinusGame.ContentLoadFinished && !Menus.deferredMainMenu && Level.Instance != null && Level.Instance.Loaded && Statics.UpdateGameplay)
								Level.Instance.Update(ID);
						}
						catch (System.Exception ex)
						{
							// Exceptions are logged and swallowed, so one failing frame does not
							// end the loop.
							Utils.DebugOut(ex.ToString());
						}

						double elapsedMS = watch[ID].Elapsed.TotalMilliseconds;
						// Pads each pass out to about one 60 Hz frame. An update taking 5 ms
						// sleeps about 11.68 ms; one taking 20 ms is clamped to a zero sleep.
						double ms = Math.Max(0, 16.68335039891717 - elapsedMS);
						watch[ID].Stop();

						System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(ms));
					}
					finally
					{
						Monitor.Exit(myLock);
					}
				}
			}

			/// <summary>
			/// Called from LoadContent. The locks are created in the same loop as the threads, so
			/// every lock exists before a level can load.
			/// </summary>
			public static void CreateAll()
			{
				Locks_LevelInstance = new object[3];

				for (int i = 0; i < 3; i++)
				{
					Locks_LevelInstance[i] = new object();

					UpdateThreads[i] = new ManagedThreadEveryFrame(3 + i);
					UpdateThreads[i].AddTask(new ThreadTask(new UpdateThread(i).Callback));
				}
			}

		}
		#endregion
		//========================================


		public enum DynamicGravity
		{
			Down,
			Right,
			Up,
			Left
		}

		/// <summary>
		/// Rotation of the play view relative to the stored grid. Cells is never rotated; GetCell
		/// remaps coordinates instead.
		/// </summary>
		DynamicGravity dynamicGravity;
		/// <summary>
		/// Size of the stored, unrotated grid. For Left and Right gravity, GetCell and
		/// DataSizeWithGravity swap its axes.
		/// </summary>
		public Point DataSize;
		public Cell StartCell;
		public Cell EndCell;
		private Cell[,] Cells;

		public DynamicGravity DynamicGrav { get { return dynamicGravity; } }

		private Drawing2D Draw2D { get { return MaximinusGame.Draw2D; } }

		//========================================
		//========================================

		//We do it this way so that we can instantly load back to 'level init' without going through parsing xml again
		public static void LoadData(int number)
		{
			if (levelData == null || levelData.number != number)
			{
				// The asset name is "L" plus a two-digit number (3 gives "L03"), or "LINTRO" when
				// the number is -2.
				levelData = MaximinusGame.ContentManager.Load<LevelData>(Statics.Paths.Levels + "L" + (number == -2 ? "INTRO" : number.ToString("00")));
				resetInfo = levelData.Clone;
			}
		}
		public static int DisplayNumber(int levelRealNumber)
		{
			// Subtracts the level count, so real number 7 is shown as 2.
			return levelRealNumber - Level.NbLevels;
		}

		//Used for LoadRatio
		public bool Loaded;
		public float LoadRatio;

		int deathCount;
		public int DeathCount
		{
			get { return deathCount; }
			set
			{
				// The string is rebuilt only on a change. This is why LoadCB sets the field to -1
				// before assigning 0: it forces a rebuild for the new level.
				if (value != deathCount)
				{
					deathCount = value;
					Utils.IntToString_NoAlloc(deathCount, DeathCountString);
					// The seven spaces are inserted before measuring, so DeathCountSize includes
					// the padding.
					DeathCountString.Insert(0, DeathCountPadding);
					DeathCountSize = MaximinusGame.Draw2D.Font.MeasureString(DeathCountString);
				}
			}
		}
		readonly string DeathCountPadding = "       ";
		public StringBuilder DeathCountString = new StringBuilder(10);
		public Vector2 DeathCountSize;

		/// <summary>
		/// False whenever no level instance exists.
		/// </summary>
		public static bool IsIntro { get { return Level.Instance != null && Level.Instance.LevelNumber == -1; } }

		/// <summary>
		/// Reads the shared static data, so it reports the number from the last LoadData call.
		/// </summary>
		public int LevelNumber { get { return levelData.number; } }

		//========================================
		//========================================
		//========================================
		//========================================

		private static ManagedThread loadThread;
		/// <summary>
		/// Registers itself as Instance right away, before any cells exist. Update threads still
		/// wait because Loaded stays false until LoadCB finishes. LoadCBEnd stops the load thread
		/// once the task is done.
		/// </summary>
		public Level()
		{
			Loaded = false;
			LoadRatio = 0f;

			Level.Instance = this;

			loadThread = new ManagedThread(1, false);
			loadThread.AddTask(new ThreadTask(LoadCB, LoadCBEnd));
		}

		private void LoadCBEnd(int taskId)
		{
			loadThread.KillImmediately();
		}

		private void LoadCB()
		{
			// All three update locks are taken in index order. Each update thread holds only one
			// lock, so there is no wait cycle.
			foreach (var o in Level.UpdateThread.Locks_LevelInstance)
				Monitor.Enter(o);

			deathCount = -1;
			DeathCount = 0;

			this.dynamicGravity = DynamicGravity.Down;

			this.DataSize = levelData.dataSize; //may change with changeGrav
			// One progress step per cell plus ten extra. A 20x30 level gives steps of 1/610. The
			// code adds 609 steps (2 before the loop, 600 in it, 7 after), so LoadRatio ends just
			// below 1, and Loaded is what marks completion.
			float ratio = 1f / (levelData.dataSize.X * levelData.dataSize.Y + 10);

			DynamicItem.ResetAll();
			LoadRatio += ratio;

			// A fresh array on each load, so no cell state from the previous attempt survives.
			Cells = new Cell[levelData.dataSize.X, levelData.dataSize.Y];
			LoadRatio += ratio;

			//make sure we have all the same stuff again!
			Utils.RandomReset();
			{
				for (int x = 0; x < levelData.dataSize.X; x++)
				{
					for (int y = 0; y < levelData.dataSize.Y; y++)
					{
						// Built from resetInfo rather than re-parsed data, so a reset only needs
						// this pass.
						this.Cells[x, y] = new Cell(x, y, resetInfo[x, y]);
						LoadRatio += ratio;
					}
				}

				// Gravity was set to Down above, so start and end positions map straight onto the
				// array here.
				StartCell = GetCell(levelData.startPos);
				EndCell = GetCell(levelData.endPos);
				LoadRatio += ratio;

				StartShopPos.Reset();
				LoadRatio += ratio;

				StartShopPos.InsertStartAndEndPosIntoLevel(true);
				LoadRatio += ratio;

				Map.Instance.LevelChanged();
				LoadRatio += ratio;

				Statics.mainChar.Reset();
				LoadRatio += ratio;

				PersistentEntities.ResetLevel();
				LoadRatio += ratio;

				// The money reset is skipped once when the menu flag is set; the flag is then
				// cleared, so the next load resets money again. Trial mode starts with 5000.
				if (!Menus.DontResetMoneyAndTools)
					Statics.mainChar.Money = Trial.IsTrial ? 5000 : 0;

				if (Menus.DontResetMoneyAndTools)
					Menus.DontResetMoneyAndTools = false;

				if (Level.IsIntro)
					Intro.Reset();

				// Collects garbage during the load, before Loaded lets gameplay resume.
				System.GC.Collect();
				LoadRatio += ratio;

				// Set while all update locks are still held; the update threads only see it after
				// the locks are released below.
				Loaded = true;
			}

			foreach (var o in Level.UpdateThread.Locks_LevelInstance)
				Monitor.Exit(o);

			MaximinusGame.ContentLoadString = "";
		}

		public int GetLiquid(Point worldPos)
		{
			// Returns -1 when the cell under the world position has no liquid.
			Cell cell = GetCell(CameraBoulder.Instance.WorldPosToLevelPos(worldPos));
			if (cell.NbLiquids == 0)
				return -1;

			Point levelPos = Utils.Vec2ToPoint(CameraBoulder.Instance.LevelPosToWorldPos(cell.RealPosInLevel));

			// The pixel offset inside the cell is divided by the subcell width to get the subcell
			// index. For example, with subcells 10 pixels wide, an offset of 25 gives index 2.
			int liquidX = (worldPos.X - levelPos.X) / (DataTypes.CellSize / DataTypes.SubCellDivision);
			int liquidY = (worldPos.Y - levelPos.Y) / (DataTypes.CellSize / DataTypes.SubCellDivision);

			return cell.LiquidIndexes[liquidX, liquidY];
		}

		public Cell GetCell(int levelX, int levelY)
		{
			return GetCell(new Point(levelX, levelY));
		}

        public Cell GetCell(Point levelPos)
		{
			// Bounds are checked against the rotated size, because callers pass positions in the
			// current view orientation.
			Point _DataSize_WithGravity = DataSize;
			//no need to check up and down separately.
			//in left and right gravity the 'x' and 'y' are swapped

			if (this.dynamicGravity == DynamicGravity.Left || this.dynamicGravity == DynamicGravity.Right)
			{
				_DataSize_WithGravity = new Point(DataSize.Y, DataSize.X);
			}

			if (levelPos.X < 0 || levelPos.Y < 0 || levelPos.X >= _DataSize_WithGravity.X || levelPos.Y >= _DataSize_WithGravity.Y)
				return OutOfBorderCell;

			//we need to rotate ourselves this shit.
			switch (this.dynamicGravity)
			{
				case DynamicGravity.Down:
					return Cells[levelPos.X, levelPos.Y];

				case DynamicGravity.Right:
					// With DataSize (10, 6), the view is 6 wide and 10 tall. View (0, 0) reads
					// Cells[0, 5], and view (5, 9) reads Cells[9, 0].
					return Cells[levelPos.Y, DataSize.Y - 1 - levelPos.X];

				case DynamicGravity.Up:
					// Both axes are mirrored: with DataSize (10, 6), view (0, 0) reads Cells[9,
					// 5].
					return Cells[DataSize.X - 1 - levelPos.X, DataSize.Y - 1 - levelPos.Y];

				default: //case DynamicGravity.Left:
					// With DataSize (10, 6), view (0, 0) reads Cells[9, 0], and view (5, 9) reads
					// Cells[0, 5].
					return Cells[DataSize.X - 1 - levelPos.Y, levelPos.X];
			}
		}


		/// <summary>
		/// If grav is sideway (Left or Right), this will return the width and height
		/// of the level ASSUMING gravity is down.
		/// (wider instead of taller).
		/// I.e. if we were currently turned onto 'cooler' side, width would be much bigger
		/// than height (as all cameras and compasses always assume grav = normal)
		/// </summary>		
		private Point DataSizeWithGravity
		{
			get
			{
				Point size = DataSize;
				if (this.dynamicGravity == DynamicGravity.Left || this.dynamicGravity == DynamicGravity.Right)
				{
					size = new Point(DataSize.Y, DataSize.X);
				}
				return size;
			}
		}

		/// <summary>
		/// True steps the enum forward (Down, Right, Up, Left), and false steps it back; both wrap
		/// around at the ends.
		/// </summary>
		public void ChangeGravity(bool sens) //true == right
		{

			this.dynamicGravity += sens ? 1 : -1;
			//bound check
			if ((int)this.dynamicGravity < (int)DynamicGravity.Down)
				this.dynamicGravity = DynamicGravity.Left;
			else if ((int)this.dynamicGravity > (int)DynamicGravity.Left)
				this.dynamicGravity = DynamicGravity.Down;

			Vector2 pos;
			// DataSizeWithGravity is read after gravity has already changed, so it is the new view
			// size. Rotating right maps the old (x, y) to (newWidth*CellSize - y, x); rotating
			// left maps it to (y, newHeight*CellSize - x).
			if (sens) //rotate RIGHT. Means, grav WAS left, which means level REAL size
				pos = new Vector2(Level.Instance.DataSizeWithGravity.X * DataTypes.CellSize - Statics.mainChar.Position.Y, Statics.mainChar.Position.X + 0 * DataTypes.CellSize);
			else//rotate LEFT. Means, grav WAS right, which means level REAL size REVERSED
				pos = new Vector2(Statics.mainChar.Position.Y, Level.Instance.DataSizeWithGravity.Y * DataTypes.CellSize - Statics.mainChar.Position.X + 0 * DataTypes.CellSize);



			// Converting to a level cell and back gives that cell's corner; adding half a cell
			// places the character at the cell's centre.
			Statics.mainChar.PositionChangeTeleport = Vector2.One * DataTypes.CellSize / 2 + CameraBoulder.Instance.LevelPosToWorldPos(CameraBoulder.Instance.WorldPosToLevelPos(pos));

			StartShopPos.InsertStartAndEndPosIntoLevel(false);

			// The camera jumps with the teleported character instead of transitioning to it.
			CameraBoulder.Instance.SkipNextTransition = true;

			// Any elevator being built is ended and the character is released, since both were
			// laid out under the old orientation.
			PersistentEntities.ElevatorBuilder.End();
			PersistentEntities.ElevatorHasCatchedCharacter = false;
		}

		#region MiningCell / MiningCellWorldPos
		public void MineCell(Point pos)
		{
			MineCell(pos, true, true);
		}


		public void MineCell(Point pos, bool giveCash, bool addParticles)
		{
            // The mining sound is skipped on the TNT explosion frame and for 0.5 s after an RPG
            // explosion. It also plays only when the cell is inside the camera frustum.
            if (MaximinusGame.CurrentFrame != PersistentEntities.TntExplosionFrame)
            {
                if (MaximinusGame.gameTime.TotalGameTime.TotalSeconds - RPG.LastExplosionTime > 0.5)
                {
                    if (CameraBoulder.Instance.FrustrumRectangle.Contains(Utils.Vec2ToPoint(CameraBoulder.Instance.LevelPosToWorldPos(Level.Instance.GetCell(pos).RealPosInLevel)))) AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Mining);
                }
            }

			CellMineLogic.Instance.NewCellMined(pos, giveCash, addParticles); //actually puts a cell 'being mined' PROCESS (which brings the particule)
			// In the intro, the mining process still starts but the block's base type is kept.
			if (!IsIntro)
				GetCell(pos).BaseType = BaseType.None; //actually destroy the block
		}
		#endregion

		#region Update/Draw
		/// <summary>
		/// Matches the three update threads: thread n updates only columns whose index mod 3 equals
		/// n.
		/// </summary>
		private const int UpdateDivider = 3;

		public void Update(int divider)
		{

			Point topLeft = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitTL);
			Point bottomRight = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitBR);
			bottomRight.Y++;

			int dist_X = Math.Abs(bottomRight.X - topLeft.X);
			int dist_Y = Math.Abs(bottomRight.Y - topLeft.Y);

			// Widens the visible area by 1.5 widths on each side and 2 heights above and below.
			// Visible corners (20, 10) and (30, 16) become (5, -2) and (45, 28), which are then
			// clamped to the grid.
			topLeft.X -= dist_X * 3 / 2;
			topLeft.Y -= dist_Y * 2;
			bottomRight.X += (dist_X * 3 / 2);
			bottomRight.Y += dist_Y * 2;

			int bottomRight_X = Math.Min(this.DataSizeWithGravity.X - 1, bottomRight.X);
			int bottomRight_Y = Math.Min(this.DataSizeWithGravity.Y - 1, bottomRight.Y);
			int x_start = Math.Max(0, topLeft.X);


			// Moves to the first column in this thread's slice; for example, a start of 5 with
			// divider 0 becomes 6. The three threads therefore never touch the same column.
			while (x_start % UpdateDivider != divider)
				x_start++;

			for (int x = x_start; x <= bottomRight_X; x += UpdateDivider) //optimize memory access for cache hit
			{
				for (int y = Math.Max(0, topLeft.Y); y <= bottomRight_Y; y++)
					GetCell(x, y).Update(divider);
			}
		}
		#endregion

		#region Draw Soild and liquids + solids
		public void Draw_Soil_And_Liquids()
		{
			MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW Soil and liquids", Color.Purple);
			Point topLeft = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitTL);
			Point bottomRight = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitBR);
			// The increments are undone by the loop starts, so the loops cover exactly the corner
			// cells; coordinates are not clamped and go to CellDrawer as they are.
			topLeft.X++;
			topLeft.Y++;

			for (int x = topLeft.X - 1; x <= bottomRight.X; x++)
				for (int y = topLeft.Y - 1; y <= bottomRight.Y; y++)
					CellDrawer.Draw_Soil_And_Liquids(x, y);
			MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW Soil and liquids");

		}

		#endregion


		#region outline

		static Vector2 outlineOrigin;
		static Vector2 outlineOffset;
		public static int outlineCornerIndex;
		public static int outlineLineIndex;

		public static void LoadContent()
		{
			whiteMarker = Textures.Sheet.SourceRectangle("whiteMarker");
			outlineOrigin = Vector2.One * 22;
			outlineOffset = new Vector2(20, 20);
			outlineLineIndex = Textures.Sheet.GetIndex("outlineLine");
			outlineCornerIndex = Textures.Sheet.GetIndex("outlineCorner");
			cellSelectedIndex = Textures.Sheet.GetIndex("cellSelected");

			// Creates the update threads and locks here, so they exist before any Level is
			// constructed and loaded.
			Level.UpdateThread.CreateAll();
		}

		/// <summary>
		/// Draws one quarter of a cell border at the cell's screen position plus the offset,
		/// rotated and flipped around the shared origin, using either the corner sprite or the
		/// straight line sprite.
		/// </summary>
		private void DrawOneQuarterEdge(Vector2 startPos, float rotation, bool isCorner, SpriteEffects flip, Color col)
		{
			Draw2D.SpriteBatch.Draw(
		Textures.Sheet.Texture,
		Drawing2D.RoundFloatPos(startPos + outlineOffset),
		Textures.Sheet.SourceRectangle(isCorner ? outlineCornerIndex : outlineLineIndex),
		col,
		rotation,
		outlineOrigin,
		1, //scale
		flip,
		0 //layer depth
	);
		}

		public static Rectangle whiteMarker;
		public static int cellSelectedIndex;

		/// <summary>
		/// Draws nothing in the intro, when the character is dead, when no cell is selected, or
		/// when the current tool hides direction.
		/// </summary>
		public void DrawCellSelected()
		{
			if (IsIntro)
				return;
			if (!Statics.mainChar.Alive)
				return;
			if (Statics.mainChar.CellSelected == CameraBoulder.TileInvalid)
				return;
			if (Tool.Current.InhibitDirection)
				return;
			MaximinusGame.Draw2D.SpriteBatch.Draw(
					Textures.Sheet.Texture,
					CameraBoulder.Instance.LevelPosToScreenPos(Statics.mainChar.CellSelected) + Vector2.One * DataTypes.CellSize / 2,
					Textures.Sheet.SourceRectangle(cellSelectedIndex),
					Color.White,
					0,
					outlineOrigin,
					1, //scale
					SpriteEffects.None,
					0 //layer depth
				);
		}

		public void Draw_Solids_And_Outline()
		{
			MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW Solids and Outline", Color.Red);

			Point topLeft = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitTL);
			Point bottomRight = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitBR);
			bottomRight.Y++;

			// TNT highlight strength pulses with the ignition timer, while the RPG highlight
			// follows the explosion's fade ratio.
			float whitePerc = Utils.PulsingRatio(PersistentEntities.TNT.IgnitedTimer, 2.35f);
			float whitePerc_RPG = RPG.LastExplosionRatio;

			for (int x = topLeft.X; x <= bottomRight.X; x++)
			{
				for (int y = topLeft.Y; y <= bottomRight.Y; y++)
				{
					var curCell = GetCell(x, y);
					BaseType baseType = curCell.BaseType;
					bool drawOutline = true;
					// Only empty and elevator cells are drawn by CellDrawer here; every other base
					// type gets a border outline instead.
					if (baseType == BaseType.None || baseType == BaseType.Elevator)
					{
						CellDrawer.Draw_Solids(curCell);
						drawOutline = false;
					}

					if (drawOutline)
						Draw_Outline(curCell, x, y);

					// TNT range takes priority. An RPG highlight fades out, and its flag is
					// cleared here once the ratio reaches 1.
					float marker = 0f;
					if (curCell.IsInRangeOfTntExplosion)
						marker = whitePerc;
					else if (curCell.IsInRangeOfRPGExplosion)
					{
						if (whitePerc_RPG < 1f)
							marker = whitePerc_RPG;
						else
							curCell.IsInRangeOfRPGExplosion = false;
					}


					// Cells in TNT range always get an overlay, at least 0.2 alpha; RPG cells get
					// one only while the marker is above zero. A marker of 0.5 gives 0.4 alpha.
					if (curCell.IsInRangeOfTntExplosion || marker > 0)
					{
						MaximinusGame.Draw2D.SpriteBatch.Draw(
							Textures.Sheet.Texture,
							CameraBoulder.Instance.LevelPosToScreenPos(new Point(x, y)),
							whiteMarker,
							Color.White * MathHelper.Lerp(0.2f, 0.6f, marker));
					}
				}
			}

			MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW Solids and Outline");
		}

		/// <summary>
		/// Each of the four quadrants checks its vertical and horizontal neighbour. When both need
		/// a border, a corner piece is drawn; when only one does, a straight piece is rotated and
		/// flipped into place; when neither does, nothing is drawn.
		/// </summary>
		private void Draw_Outline(Cell cell, int levelX, int levelY)
		{
			BaseType baseType = cell.BaseType;

			switch (baseType)
			{
				case BaseType.None:
				case BaseType.Elevator:
					return;
			}

			Vector2 screenPos = CameraBoulder.Instance.LevelPosToScreenPos(new Point(levelX, levelY));
			Color color = Color.White;
			bool up, left;

			switch (baseType)
			{
				case BaseType.Unbreakable:
					color = Color.LightGray;
					break;
				default:
					color = Color.Gold;
					break;
			}


			#region Top Left
			up = TestShouldDrawBorder(GetCell(levelX, levelY - 1).BaseType, baseType);
			left = TestShouldDrawBorder(GetCell(levelX - 1, levelY).BaseType, baseType);

			if (up && left)
				DrawOneQuarterEdge(screenPos, 0, true, SpriteEffects.None, color);
			else if (up)
				DrawOneQuarterEdge(screenPos, 0, false, SpriteEffects.None, color);
			else if (left)
				DrawOneQuarterEdge(screenPos, -MathHelper.PiOver2, false, SpriteEffects.FlipHorizontally, color);
			#endregion

			#region Top Right
			up = TestShouldDrawBorder(GetCell(levelX, levelY - 1).BaseType, baseType);
			left = TestShouldDrawBorder(GetCell(levelX + 1, levelY).BaseType, baseType);

			if (up && left)
				DrawOneQuarterEdge(screenPos, 0, true, SpriteEffects.FlipHorizontally, color);
			else if (up)
				DrawOneQuarterEdge(screenPos, 0, false, SpriteEffects.FlipHorizontally, color);
			else if (left)
				DrawOneQuarterEdge(screenPos, -MathHelper.PiOver2, false, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, color);
			#endregion

			#region Bottom Left
			up = TestShouldDrawBorder(GetCell(levelX, levelY + 1).BaseType, baseType);
			left = TestShouldDrawBorder(GetCell(levelX - 1, levelY).BaseType, baseType);

			if (up && left)
				DrawOneQuarterEdge(screenPos, 0, true, SpriteEffects.FlipVertically, color);
			else if (up)
				DrawOneQuarterEdge(screenPos, 0, false, SpriteEffects.FlipVertically, color);
			else if (left)
				DrawOneQuarterEdge(screenPos, -MathHelper.PiOver2, false, SpriteEffects.None, color);
			#endregion

			#region Bottom Right
			up = TestShouldDrawBorder(GetCell(levelX, levelY + 1).BaseType, baseType);
			left = TestShouldDrawBorder(GetCell(levelX + 1, levelY).BaseType, baseType);

			if (up && left)
				DrawOneQuarterEdge(screenPos, 0, true, SpriteEffects.None | SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally, color);
			else if (up)
				DrawOneQuarterEdge(screenPos, MathHelper.Pi, false, SpriteEffects.None, color);
			else if (left)
				DrawOneQuarterEdge(screenPos, +MathHelper.PiOver2, false, SpriteEffects.FlipHorizontally, color);
			#endregion
		}

		/// <summary>
		/// Unbreakable cells border anything that is not unbreakable. Other solids border a
		/// different type, except unbreakable, whose own side draws that edge. Out-of-grid
		/// positions read as Unbreakable, so no cell draws a border toward the level edge.
		/// </summary>
		private static bool TestShouldDrawBorder(BaseType neighbor, BaseType current)
		{
			switch (current)
			{
				case BaseType.Unbreakable:
					return neighbor != BaseType.Unbreakable;

				case BaseType.None: //because we took it out so it could handle the weirdo case when camera is out of level!
					return false;

				default:
					return neighbor != current && neighbor != BaseType.Unbreakable;
			}
		}

		#endregion

		#region Death

		/// <summary>
		/// Uses Euclidean distance in cells with the radius shrunk by 0.1. With a radius of 2, a
		/// cell at offset (1, 1), 1.41 away, is inside; a cell at (2, 0), 2 away, is outside.
		/// </summary>
		public static bool ExplosionTest(int cellX, int cellY, Point explosionLevelPos, float ExplosionCellRadius)
		{
			//borders not followed by dynamic items ANYWAY, worry not.
			if (Level.Instance.GetCell(cellX, cellY) == OutOfBorderCell)
				return false;
			
			double dist = Math.Sqrt(Math.Pow(cellX - explosionLevelPos.X, 2) + Math.Pow(cellY - explosionLevelPos.Y, 2));

			//radius. -0.1 focedes cell under player is not destroyed
			return dist <= ExplosionCellRadius - 0.1f; 
		}

		/// <summary>
		/// Every listed cell is destroyed with cash and without particles. The character then gets
		/// pushed back and is killed if inside the radius.
		/// </summary>
		public void ExplosionAt(Vector2 explosionPosition, float ExplosionRadiusInCells, float blowbackPower, List<Cell> cellsInRangeOfExplosion, bool taintCellForHighlightingAfterwards)
		{
			foreach (var item in cellsInRangeOfExplosion)
			{

				item.IsInRangeOfTntExplosion = false; //position could possibly have just been mined

				if (taintCellForHighlightingAfterwards)
				{
					if (item.RealPosInLevel != new Point(-1, -1)) //ignore array borders
						item.IsInRangeOfRPGExplosion = true;
				}

				item.Destroy(/*giveCash Yes,*/true, /*Particles No*/false);
			}

			float distFromPlayer = Vector2.Distance(Statics.mainChar.Position, explosionPosition);

			// Player distance is divided by the effective radius in pixels. Inside the radius, the
			// ratio is below 1 and the falloff is full. Beyond it, the falloff drops linearly to 0
			// at three times the radius; a ratio of 1.5 gives 0.75.
			float ratio = distFromPlayer / ((ExplosionRadiusInCells - 0.1f) * DataTypes.CellSize);
			float blowBackPower = 1;
			if (ratio > 1) //border of explosion are more and more 
			{
				blowBackPower = ratio - 1;
				blowBackPower /= 2;
				blowBackPower = 1 - Utils.clampRatio(blowBackPower);
			}

			// The push points away from the explosion and scales by the caller's power times the
			// distance falloff.
			PersistentEntities.PullForce += Vector2.Normalize(Statics.mainChar.Position - explosionPosition) * blowbackPower * blowBackPower;

			// Only a ratio strictly below 1 kills; at exactly 1, the character survives with full
			// blowback.
			if (ratio < 1)
				Statics.mainChar.KillBloodExplosion();
		}
		#endregion
	}
}
