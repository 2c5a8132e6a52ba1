/*
 * Animates the reward for each mined cell and credits its cash. NewCellMined fills the next slot
 * of a fixed ring of Item objects with the cell's quarter sprites, the item sprite, a popup string
 * and the value to pay. Draw advances each live item along a one-second timeline and marks it dead
 * when the time is up. The next Update credits any dead item that still holds a value to the main
 * character's money, then zeroes it so it pays only once. Instance is set by the constructor and
 * read by Item.Reset, so the class must be built before any cell is mined.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;
using BoulderDataTypes;

namespace Boulder
{
	public class CellMineLogic
	{
		private const int maxItems = 20;

		/// <summary>
		/// Base cash per material; Values maps BaseType to these, and the paid amount is doubled by
		/// ValueCoeff.
		/// </summary>
		private const int ValueGold = 200;
		private const int ValueDiam1 = 500;
		private const int ValueDiam2 = 25;
		private const int ValueDiam3 = 50;
		private const int ValueDiam4 = 100;
		private const int ValueCoal = 100 ;
		private const int ValueCoeff = 2;

		
        public static CellMineLogic Instance;

		private Item[] items = new Item[maxItems];
		/// <summary>
		/// Ring index into items; after maxItems cells the oldest slot is overwritten, whether or
		/// not it is still animating.
		/// </summary>
		private int nextFreeItem;

		private PixelCustomParticlesSystem2D particles;

		public class Item
		{
			public const float LifeTime = 1f;
			/// <summary>
			/// Reads GUI.Instance when Item's static fields are initialised, so the GUI must exist
			/// by then.
			/// </summary>
			public static readonly Vector2 EndPos = GUI.Instance.uiBoxMoney.ActualCenterPos - Vector2.UnitX * 100f;
			public static readonly Vector2 Origin = new Vector2(DataTypes.CellSize * 0.5f, DataTypes.CellSize * 0.5f);

			public Rectangle itemRect;

			/// <summary>
			/// Source rectangles of the four quarters of the mined cell, used for the
			/// breaking-apart effect.
			/// </summary>
			public Rectangle[] cellRects = new Rectangle[4];
			// from origin/2
			public Vector2[] CellDivisionOffsets = new Vector2[4]; 

			public Color color;
			public Point levelStartPos;

			public double startTime;
			/// <summary>
			/// startTime of -1 is the dead marker; assigning this property resets it to -1.
			/// </summary>
			public bool Alive
			{
				get { return startTime != -1; }
				set { startTime = -1.0; }
			}
			public StringBuilder popupValue;
			public Vector2 popupOffset;
			private static readonly string prePopup = "+";
			private static readonly string postPopup = "$";

			public int value;

			public Item()
			{
				startTime = -1.0;
				popupValue = new StringBuilder(10);
			}

			/// <summary>
			/// Splits the cell source into quadrants, e.g. a 32x32 source at (64,0) gives 16x16
			/// rects at (64,0), (80,0), (64,16) and (80,16). With giveCash false, itemRect is empty
			/// and value is 0, so nothing is drawn or paid. For Gold, value is 200*2 = 400 and the
			/// popup reads "+400$", built by inserting in reverse order at index 0. The popup sits
			/// one cell to the right when veloSens is set, otherwise its own text width to the
			/// left.
			/// </summary>
			public void Reset(BaseType baseType, bool veloSens, Rectangle cellSrcRect, Rectangle itemSrcRect, Color color, Point levelStartPos, bool giveCash, double startTime)
			{
				cellRects[0] = cellSrcRect;
				cellRects[0].Width /= 2;
				cellRects[0].Height /= 2;
				cellRects[1] = cellRects[0];
				cellRects[1].X += cellSrcRect.Width / 2;
				cellRects[2] = cellRects[0];
				cellRects[2].Y += cellSrcRect.Height / 2;
				cellRects[3] = cellRects[0];
				cellRects[3].X += cellSrcRect.Width / 2;
				cellRects[3].Y += cellSrcRect.Height / 2;

				CellDivisionOffsets[0] = Origin * new Vector2(-0.5f, -0.5f);
				CellDivisionOffsets[1] = Origin * new Vector2(0.5f, -0.5f);
				CellDivisionOffsets[2] = Origin * new Vector2(-0.5f, 0.5f);
				CellDivisionOffsets[3] = Origin * new Vector2(0.5f, 0.5f);

				itemRect = giveCash ? itemSrcRect : Rectangle.Empty;
				this.color = color;
				this.startTime = startTime;
				this.levelStartPos = levelStartPos;
				this.value = giveCash ? CellMineLogic.Instance.Values[(int)baseType] * 2 : 0;

				if (value > 0)
				{
					popupValue.Length = 0;
					popupValue.Insert(0, postPopup);
					popupValue.Insert(0, CellMineLogic.Instance.ValueStrings[(int)baseType]);
					popupValue.Insert(0, prePopup);
					Vector2 mes = MaximinusGame.Draw2D.Font.MeasureString(popupValue);
					popupOffset = veloSens ? Vector2.UnitX * DataTypes.CellSize : Vector2.UnitX * mes.X * -1;
				}
				else
				{
					popupValue.Length = 0;
				}
			}

		}

		/// <summary>
		/// Indexed by the BaseType cast to int; types not assigned below keep 0 and yield "0"
		/// strings.
		/// </summary>
		public readonly int[] Values = new int[10];
		public readonly string[] ValueStrings = new string[10];

		public CellMineLogic()
		{
			// Singleton: a second construction throws, because Item.Reset reads Values through
			// Instance.
			if (CellMineLogic.Instance != null)
			{
				throw new Exception("only one instance supported");
			}
			CellMineLogic.Instance = this;

			for (int i = 0; i < maxItems; i++)
			{
				items[i] = new Item();
			}
			nextFreeItem = 0;

			particles = new PixelCustomParticlesSystem2D(7.0f, ValueGold);
			ParticleSystem2D.SetOffsetPositions(MaximinusGame.Draw2D.ScreenSize, Vector2.Zero);

			Values[(int)BaseType.None] = 0;
			Values[(int)BaseType.Soil] = 0;
			Values[(int)BaseType.Gold] = ValueGold;
			Values[(int)BaseType.Coal] = ValueCoal;
			Values[(int)BaseType.Diam1] = ValueDiam1;
			Values[(int)BaseType.Diam2] = ValueDiam2;
			Values[(int)BaseType.Diam3] = ValueDiam3;
			Values[(int)BaseType.Diam4] = ValueDiam4;
			Values[(int)BaseType.Unbreakable] = 0;

			// Precomputed once so the popup text needs no number formatting per mined cell.
			for (int i = 0; i < Values.Length; i++)
			{
				ValueStrings[i] = (Values[i] * ValueCoeff).ToString();
			}
		}

		public void NewCellMined(Point levelPos, bool giveCash, bool addParticles)
		{
			Cell cellMined = Level.Instance.GetCell(levelPos);
			BaseType baseType = cellMined.BaseType;

			// During the intro no item is created, so mining there plays no animation and pays no
			// cash.
			if (Level.IsIntro == false)
			{
				CellDrawer p = CellDrawer.RelevantDrawer(cellMined);
				items[nextFreeItem].Reset(
					baseType,
					Statics.mainChar.VeloSens,
					p.FinalSourceRectangle(levelPos.X, levelPos.Y),
					p.itemRect,
					p.paintColor,
					levelPos,
					giveCash,
					Maximinus.MaximinusGame.gameTime.TotalGameTime.TotalSeconds);
				nextFreeItem = (nextFreeItem + 1) % maxItems;
			}

			// particle effects are a bit "heavier" than just acknowledging cash gain...
			// skip some if in intro, for faster level transitions
			if (Level.IsIntro == false || (Maximinus.MaximinusGame.CurrentFrame % 3 == 0 && CameraBoulder.Instance.FrustrumRectangle.Contains(Utils.Vec2ToPoint(new Vector2(levelPos.X * DataTypes.CellSize, levelPos.Y * DataTypes.CellSize)))))
			{
				if (addParticles)
				{
					particles.AddParticlesColor(CameraBoulder.Instance.LevelPosToWorldPos(levelPos) + Item.Origin, 10, Map.BaseColor(baseType));
				}
			}
		}

		public void Update()
		{
			foreach (Item it in items)
			{
				// Dead but unpaid: Draw marks items dead, so cash arrives on the Update after the
				// animation ends.
				if (it.Alive == false && it.value > 0)
				{
					Statics.mainChar.Money += it.value;
					it.value = 0;
					AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Cash);
				}
			}
		}

		public void Draw()
		{
			MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW Mined ITEMS", Color.SlateBlue);
			particles.DrawManual(Maximinus.MaximinusGame.gameTime);

			float linear;
			Vector2 actualPos;
			foreach (Item it in items)
			{
				if (it.Alive)
				{
					// Progress in [0,1] over Item.LifeTime seconds; once it reaches 1 the item
					// dies and Update pays it.
					linear = Timer.Ratio(Maximinus.MaximinusGame.gameTime, it.startTime, Item.LifeTime);
					if (linear >= 1f)
					{
						it.Alive = false;
					}
					actualPos = Utils.LerpVector2(CameraBoulder.Instance.LevelPosToScreenPos(it.levelStartPos), Item.EndPos, linear);

					// it is what it is because of the clockwise render target this is drawn to
					MaximinusGame.Draw2D.SpriteBatch.Draw(
						Textures.Sheet.Texture,
						actualPos,
						it.itemRect,
						it.color);

					// Fragments run four times faster and are done in the first quarter of life;
					// at linear 0.125, linear2 is 0.5, offsets grow by 1.5, they drop a quarter
					// cell and alpha is about 0.97.
					float linear2 = Utils.clampRatio(linear * 4f);
					if (linear2 < 1f)
					{
						for (int i = 0; i < it.cellRects.Length; i++)
						{
							MaximinusGame.Draw2D.SpriteBatch.Draw(
								Textures.Sheet.Texture,
								// we use the center of the cell as position, since the origin needs to be right in the center for fragmentation
								CameraBoulder.Instance.LevelPosToScreenPos(it.levelStartPos) + // center of cell
								(Item.Origin) + // origin of splitted cell set at the center
								(it.CellDivisionOffsets[i] * (1f + linear2)) // offset from center, + push away
								+ Vector2.UnitY * (DataTypes.CellSize * 0.5f) * linear2, // fall a bit as well
								it.cellRects[i],
								it.color * (1f - (float)Math.Pow(linear2, 5.0)), // fast fadeout towards the end
								// we don't want any rotation of the sprite
								0f,
								Item.Origin * 0.5f,
								1f,
								SpriteEffects.None,
								0f);
						}
					}

					// Popup is opaque until 90% of life and fades linearly after, e.g. 0.5 at
					// linear 0.95, while rising 60 pixels over the lifetime.
					float linear3 = linear < 0.9f ? 1f : (1f - linear) / 0.1f;
					MaximinusGame.Draw2D.DrawStringWithSelectEffect(it.popupValue, CameraBoulder.Instance.LevelPosToScreenPos(it.levelStartPos) + it.popupOffset - Vector2.UnitY * linear * 60f, Color.Black * linear3, Color.White * linear3, 1f, 1f);
				}
			}
			MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW Mined ITEMS");
		}
	}
}
