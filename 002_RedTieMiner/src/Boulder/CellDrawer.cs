/*
 * Draws the level's terrain cells from a shared sprite sheet. Each cell picks its look through a
 * set of static CellDrawer instances, chosen by the cell's base type or, for elevators, by which
 * neighbour links it has. The per-row draw call first draws the cell's liquids, then draws the
 * cell's tile. Some ore cells also get a brief pulsing sparkle overlay whose timing differs from
 * cell to cell. LoadContent must run after Textures.Sheet is loaded and before any drawing, since
 * RelevantDrawer returns the static drawers it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BoulderDataTypes;
using Maximinus;

namespace Boulder
{
	public class CellDrawer
	{
		public readonly Color paintColor;

		private readonly Rectangle sheetRect;
		/// <summary>
		/// Sprite-sheet rectangle for the item this ore yields; Rectangle.Empty for soil, rock and
		/// elevator drawers.
		/// </summary>
		public readonly Rectangle itemRect;
		private Vector2 origin;
		private readonly bool HasShinyReflection;

		/// <summary>
		/// Number of CellSize tiles along each side of the square sheet region; for example, a
		/// 64-pixel region with a cell size of 16 gives 4.
		/// </summary>
		private readonly int CellByDimension;
		private Rectangle srcRect = Rectangle.Empty;

		private static Rectangle pulsingStarRect;

		public static CellDrawer Soft, Hard, Gold, Diam1, Diam2, Diam3, Diam4, Coal;
		public static CellDrawer ElevatorMiddle,ElevatorEnd, ElevatorSolo;
		private static Updater updater;
		private static float shinyOffsetRatio;

		public static void LoadContent()
		{
			// start piles
			Soft = new CellDrawer(Textures.Sheet.SourceRectangle("soilBig"), Rectangle.Empty, Color.White, false);
			// Unbreakable rock is tinted slightly grey: 225/255 on each channel.
			Hard = new CellDrawer(Textures.Sheet.SourceRectangle("unbreakableBig"), Rectangle.Empty, new Color(Vector3.One * 225f / 255), false);
			
			// end piles

			Gold = new CellDrawer(Textures.Sheet.SourceRectangle("soilGold"), Textures.Sheet.SourceRectangle("itemGold"), Color.White, true);
			Diam1 = new CellDrawer(Textures.Sheet.SourceRectangle("soilDiam1"), Textures.Sheet.SourceRectangle("itemDiam1"), Color.White, true);
			Diam2 = new CellDrawer(Textures.Sheet.SourceRectangle("soilDiam2"), Textures.Sheet.SourceRectangle("itemDiam2"), Color.White, true);
			Diam3 = new CellDrawer(Textures.Sheet.SourceRectangle("soilDiam3"), Textures.Sheet.SourceRectangle("itemDiam3"), Color.White, true);
			Diam4 = new CellDrawer(Textures.Sheet.SourceRectangle("soilDiam4"), Textures.Sheet.SourceRectangle("itemDiam4"), Color.White, true);
			Coal = new CellDrawer(Textures.Sheet.SourceRectangle("soilCoal"), Textures.Sheet.SourceRectangle("itemCoal"), Color.White, false);


			ElevatorMiddle = new CellDrawer(Textures.Sheet.SourceRectangle("ElevatorMiddleCell"), Rectangle.Empty, Color.White, false);
			ElevatorEnd = new CellDrawer(Textures.Sheet.SourceRectangle("ElevatorEndCell"), Rectangle.Empty, Color.White, false);
			ElevatorSolo = new CellDrawer(Textures.Sheet.SourceRectangle("ElevatorSoloCell"), Rectangle.Empty, Color.White, false);

			pulsingStarRect = Textures.Sheet.SourceRectangle("soilReflection");



			updater = new Updater();
		}
				
		public CellDrawer(Rectangle sheetRect, Rectangle itemRect, Color paintColor, bool hasShiny)
		{
			this.sheetRect = sheetRect;
			this.itemRect = itemRect;
			int width = sheetRect.Width;
			int height = sheetRect.Height;

			this.paintColor = paintColor;
			origin = new Vector2(DataTypes.CellSize / 2, DataTypes.CellSize / 2);

			srcRect.Width = DataTypes.CellSize;
			srcRect.Height = DataTypes.CellSize;



			//bigTex should be square and we should be able to cut it into some convenient amout of blocks

			if (width != height || width % DataTypes.CellSize != 0)
			{
				// A region that isn't a whole number of tiles per side would make
				// FinalSourceRectangle cut tiles partly outside it.
				throw new System.Exception("big tex not correct size, should be square and multiple of " + DataTypes.CellSize);
			}

			CellByDimension = width / DataTypes.CellSize;
			HasShinyReflection = hasShiny;


		}

		public static void Draw_Soil_And_Liquids(int levelX, int levelY)
		{
			Cell cell = Level.Instance.GetCell(levelX, levelY);
			Vector2 screenPos = CameraBoulder.Instance.LevelPosToScreenPos(new Point(levelX, levelY));
			shinyOffsetRatio = (float)MaximinusGame.gameTime.TotalGameTime.TotalSeconds % 1f;

			switch (cell.BaseType)
			{
				case BaseType.None:
				{
					// Empty cells only show liquids, so the method returns before a drawer is
					// looked up.
					Draw_Liquids(cell);
					return;
				}
				case BaseType.Elevator:
				{
					// Elevators draw their liquids underneath, then break out so the elevator tile
					// is drawn on top.
					Draw_Liquids(cell);
					break;
				}
			}

			CellDrawer cellDrawer = RelevantDrawer(cell);
			cellDrawer.DrawInstance(levelX, levelY, cell, screenPos);
		}

		public static CellDrawer RelevantDrawer(Cell cell)
		{
			switch (cell.BaseType)
			{
				case BaseType.Soil:
				{
					return Soft;
				}
				case BaseType.Unbreakable:
				{
					return Hard;
				}
				case BaseType.Gold:
				{
					return Gold;
				}
				case BaseType.Diam1:
				{
					return Diam1;
				}
				case BaseType.Diam2:
				{
					return Diam2;
				}
				case BaseType.Diam3:
				{
					return Diam3;
				}
				case BaseType.Diam4:
				{
					return Diam4;
				}
				case BaseType.Coal:
				{
					return Coal;
				}
				case BaseType.Elevator:
				{
					// Linked on both sides means a middle segment; no links means a one-cell
					// elevator; exactly one link means an end piece.
					if ((cell.ElevatorCellNext != null) && (cell.ElevatorCellPrevious != null))
					{
						return ElevatorMiddle;
					}
					else
					{
						if((cell.ElevatorCellNext == null) && (cell.ElevatorCellPrevious == null))
						{
							return ElevatorSolo;
						}
						else
						{
							return ElevatorEnd;
						}
					}
				}
				default:
				{
					return RelevantDrawer(cell);
				}
			}
		}

		public static void Draw_Liquids(Cell cell)
		{
			if (cell.NbLiquids > 0)
			{
				for (int i = 0; i < 2; i++)
				{
					for (int j = 0; j < 2; j++)
					{

						var index = cell.LiquidIndexes[i, j];
						// -1 marks an empty slot in the cell's 2x2 grid of liquid slots; other
						// values index DynamicItem.items.
						if(index != -1)DynamicItem.items[index].Draw();

					}
				}
			}
		}

		public static void Draw_Solids(Cell cell)
		{
			var index = cell.SolidIndex;
			if (index != -1)DynamicItem.items[index].Draw();
		}

		public Rectangle FinalSourceRectangle( int levelX,  int levelY)
		{
			// Tiles the sheet region across the level so neighbouring cells show different parts
			// of the big texture. For example, with a cell size of 16, CellByDimension 4 and the
			// region at (128,0), cell (5,2) takes column 5 mod 4 = 1 and row 2. That gives a
			// source rectangle at (144,32), 16 pixels square.
			return new Rectangle(DataTypes.CellSize * Utils.Modulo(levelX, CellByDimension) + this.sheetRect.X, DataTypes.CellSize * Utils.Modulo(levelY, CellByDimension) + this.sheetRect.Y, this.srcRect.Width, this.srcRect.Height);
		}

		private void DrawInstance(int levelX, int levelY, Cell cell, Vector2 screenPos)
		{
			Vector2 final = Maximinus.Drawing2D.RoundFloatPos(screenPos);

			float scale = cell.Scale;
			if (scale != 1)
			{
				// The sprite is drawn from its top-left corner, so a shrunken cell is shifted to
				// stay centred. For example, scale 0.5 with a cell size of 16 moves it 4 pixels
				// right and down.
				final += Vector2.One * (1f-scale) * DataTypes.CellSize / 2f;
			}
			float rotation = 0;
			float scaleInDrawing = scale;
			Vector2 secondOffset = Vector2.Zero;
			SpriteEffects effects = SpriteEffects.None;

			if(cell.BaseType == BaseType.Elevator)
			{
				Cell theOtherElevatorCell = cell.ElevatorCellNext!=null?cell.ElevatorCellNext:cell.ElevatorCellPrevious;//null if its the last

				if (theOtherElevatorCell != null)
				{
					// Cells in the same column mean the elevator runs vertically.
					bool vertical =  cell.RealPosInLevel.X == theOtherElevatorCell.RealPosInLevel.X;
				
					if (vertical)
					{
						rotation = (float)System.Math.PI / 2;
						// A quarter turn about the top-left corner swings the tile one cell to the
						// left. The extra CellSize in X moves it back into its own cell.
						secondOffset = Vector2.UnitX * DataTypes.CellSize;
					}

					// Only end pieces are mirrored: the sprite is flipped when the linked
					// neighbour is above, or to the left for a horizontal run.
					if ((cell.ElevatorCellPrevious == null) || (cell.ElevatorCellNext == null))
					{
						if (vertical)
						{
							if (theOtherElevatorCell.RealPosInLevel.Y < cell.RealPosInLevel.Y)
							{
								effects = SpriteEffects.FlipHorizontally;
							}
						}
						else
						{
							if (theOtherElevatorCell.RealPosInLevel.X < cell.RealPosInLevel.X)
							{
								effects = SpriteEffects.FlipHorizontally;
							}
						}

					}
				}

			}

			MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, final + secondOffset, FinalSourceRectangle(levelX, levelY), this.paintColor, rotation, Vector2.Zero, scaleInDrawing, effects, 0f);
			if (HasShinyReflection)
			{
				// The sparkle is only tried on cells whose X and Y parities differ, a checkerboard
				// pattern.
				if ((levelX % 2) != (levelY % 2))
				{
					MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, final, pulsingStarRect, Color.White * Updater.Ratio(MaximinusGame.gameTime, levelX, levelY), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
				}
			}
		}


		public class Updater
		{
			public static float Ratio(GameTime gameTime, int levelX, int levelY)
			{
				// Adds a per-cell phase of PI*(x+1)*(y+1) seconds to the game time, then maps the
				// result onto a 6-second cycle between 0 and 1.
				float ratio = (float)(gameTime.TotalGameTime.TotalSeconds + System.Math.PI * (levelX + 1) * (levelY + 1)) % 6f / 6f;
				ratio -= (int)ratio;
				return Curve(ratio);
			}

			private static float Curve(float ratio)
			{
			
				float dif = System.Math.Abs(.5f - ratio);

				// Brightness is above zero only while the cycle position is within 0.03 of the
				// middle, about 0.36 seconds of each cycle. For example, 0.5 gives 1 and 0.515
				// gives sqrt(0.5), about 0.71.
				return (float)System.Math.Sqrt(Utils.clampRatio(MathHelper.Lerp(1f,0f,dif/.03f)));
			}
		}

			
	}
}
