/*
 * Map is a single-instance overlay that shows the level as a minimap texture, one texel per cell,
 * on a background that unrolls from the left. LevelChanged must run before the map is first shown,
 * because it creates the texture and color buffer sized to the level. Showing the map signals a
 * background thread that colors every cell, uploads the texture, resets zoom, centers on the
 * player and then sets textureReady. Update drives the animated pan back to the player and the
 * unroll, and HandleInput pans, zooms, closes or recenters. Draw crops the texture around focus
 * and clips everything to the unrolled width.
 */
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;
using Threading = Maximinus.Threading;
using BoulderDataTypes;

namespace Boulder
{
	public class Map : ObjDrawUpdateWithTransition
	{
		public static Map Instance = null;

		private static readonly Color ColBackground = new Color(32, 21, 14);
		private static readonly Color ColUnbreakable = new Color(138, 138, 138);
		private static readonly Color ColUndiscovered = Color.Black;

		/// <summary>
		/// Per-channel spread handed to ColorVariationOf so neighbouring cells of one type differ
		/// slightly; callers scale it up or down per type.
		/// </summary>
		private static readonly Vector3 ColorVariation = Vector3.One * 0.15f / 3;

		private const float transitionTime = 0.2f;

		private const int defaultZoomWidth = 120;
		private const int zoomWidthMinimum = 40;
		private const int border = 40;

		/// <summary>
		/// Pixel columns of the background art between which the rolling part is animated; Draw
		/// keeps the first UnrollStart columns fixed.
		/// </summary>
		static readonly int UnrollStart = 84;
		static readonly int UnrollEnd = 835;
		readonly Rectangle destRectBorders;
		readonly Rectangle destRectMap;

		readonly Rectangle TexBG;
		readonly Rectangle TexFace;
		readonly Rectangle TexInsideBorders;
		readonly Vector2 originFace;

		/// <summary>
		/// Set by the compute thread only after colors, zoom and focus are all written; Draw and
		/// the unroll wait on it.
		/// </summary>
		bool textureReady;

		System.Threading.AutoResetEvent computeEvent;
		Threading.ManagedThread computeThread;

		/// <summary>
		/// Texture is maxSize wide and twice maxSize tall: rows from 0 hold cell colors and rows
		/// from MapSize.Y hold the highlight mask for the same cells.
		/// </summary>
		Texture2D textureTrans;
		Color[] colors;
		/// <summary>
		/// Square window of the texture currently shown, centered on focus.
		/// </summary>
		Rectangle texSrcRect;

		Point focus;
		/// <summary>
		/// Player's cell at the time the texture was computed, where the face marker is drawn.
		/// </summary>
		Point myPos;

		Point transitionStart;
		Point transitionEnd;

		int zoomWidth;
		int zoomWidthMaximum;

		Timer focusOnPlayerTimer;

		SpriteEffects flip;

		/// <summary>
		/// Level size as seen on screen: width and height swap when gravity points left or right.
		/// </summary>
		Point MapSize
		{
			get
			{
				if (Level.Instance.DynamicGrav == Level.DynamicGravity.Left || Level.Instance.DynamicGrav == Level.DynamicGravity.Right)
					return new Point(Level.Instance.DataSize.Y, Level.Instance.DataSize.X);
				else
					return Level.Instance.DataSize;
			}
		}


		ObjDrawUpdateWithTransition TransitionUnroll;
		bool discarded = false;
		public Map()
			: base(transitionTime, false, true, false)
		{
			if (Instance != null)
				throw new Exception("only one instance supported");
			Instance = this;

			textureReady = false;
			computeEvent = new System.Threading.AutoResetEvent(false);
			computeThread = new Maximinus.Threading.ManagedThread(3);
			computeThread.AddTask(new Threading.ThreadTask(computeCallback));

			/* src tex */
			TexBG = Textures.Sheet.SourceRectangle("mapBG");
			TexFace = Textures.Sheet.SourceRectangle("face");
			TexInsideBorders = Textures.Sheet.SourceRectangle("mapTextureBorders");
			originFace = Drawing2D.RoundFloatPos(new Vector2(TexFace.Width / 2, TexFace.Height / 2));

			destRectBorders = new Rectangle(MaximinusGame.Draw2D.ScreenSizePoint.X / 2 - TexBG.Width / 2, MaximinusGame.Draw2D.ScreenSizePoint.Y / 2 - TexBG.Height / 2, TexBG.Width, TexBG.Height);
			destRectMap = new Rectangle(destRectBorders.X + 127, destRectBorders.Y + 55, destRectBorders.Height - 80, destRectBorders.Height - 80);
			texSrcRect = Rectangle.Empty;
			focusOnPlayerTimer = new Timer();
			TransitionUnroll = new ObjDrawUpdateWithTransition(0.5f, false, true, false);
		}

		protected override void OnShown()
		{
			// Wakes the compute thread so the map is rebuilt from the current level each time it
			// opens.
			computeEvent.Set();
			discarded = false;
		}

		void computeCallback()
		{
			while (true)
			{
				computeEvent.WaitOne();

				Maximinus.Utils.RandomReset();
				textureReady = false;

				// Color priority per cell: black when undiscovered, otherwise base terrain, then
				// solid, then liquid, then a varied background tone; each later step only fills a
				// color that is still transparent.
				for (int cellX = 0; cellX < MapSize.X; ++cellX)
				{
					for (int cellY = 0; cellY < MapSize.Y; ++cellY)
					{
						int index = cellY * textureTrans.Width + cellX;
						Cell cell = Level.Instance.GetCell(cellX, cellY);

						if (cell.Discovered == 0)
						{
							colors[index] = ColUndiscovered;
						}
						else
						{
							colors[index] = BaseColor(cell.BaseType);
						}

						if (colors[index] == Color.Transparent)
							colors[index] = SolidColor(cell.SolidIndex);

						if (colors[index] == Color.Transparent && cell.NbLiquids > 0)
							colors[index] = LiquidColor(cell.LiquidIndexes);

						if (colors[index] == Color.Transparent)
							colors[index] = Maximinus.Utils.ColorVariationOf(ColBackground, ColorVariation / 2);

						// Partly seen cells are blended from black; for example, Discovered 0.5
						// gives a color halfway between black and the cell color.
						if (cell.Discovered < 1)
						{
							colors[index] = Maximinus.Utils.LerpColor(ColUndiscovered, colors[index], cell.Discovered);
						}
						int shadowIndex = index + textureTrans.Width * MapSize.Y;
						// Mask is white scaled by Discovered for discovered cells whose type is
						// not None, Unbreakable, Soil or Elevator, and transparent otherwise; Draw
						// pulses it over the map.
						colors[shadowIndex] = ((cell.Discovered == 0) || (cell.BaseType == BaseType.None) || (cell.BaseType == BaseType.Unbreakable) || (cell.BaseType == BaseType.Soil) || (cell.BaseType == BaseType.Elevator)) ? Color.Transparent : Color.White * cell.Discovered;
					}
				}

				textureTrans.SetData(colors);

				// Zoom cannot exceed the shorter map side, and each opening restarts at the
				// default zoom.
				zoomWidthMaximum = Math.Min(MapSize.X, MapSize.Y);
				zoomWidth = defaultZoomWidth;

				UpdateZoom(false);

				var pos = CameraBoulder.Instance.WorldPosToLevelPos(Maximinus.Utils.Vec2ToPoint(Statics.mainChar.Position));
				focus = pos;

				myPos = focus;

				flip = Statics.mainChar.VeloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
				UpdateFocus();

				// Set last so Draw waits until texture, zoom and focus are all in place.
				textureReady = true;
			}
		}

		/// <summary>
		/// Must run when the level changes and before the map is shown. It disposes any previous
		/// texture and makes each half maxSize square, large enough for either orientation since
		/// MapSize swaps with gravity.
		/// </summary>
		public void LevelChanged()
		{
			int maxSize = Math.Max(MapSize.X, MapSize.Y);

			if (textureTrans != null)
				// if not the first one
				textureTrans.Dispose();

			textureTrans = new Texture2D(MaximinusGame.Draw2D.Device, maxSize, maxSize * 2);
			colors = new Color[textureTrans.Width * textureTrans.Height];
		}

		public static Color BaseColor(BaseType baseType)
		{
			switch (baseType)
			{
				case BaseType.None: return Color.Transparent;
				case BaseType.Soil: return Maximinus.Utils.ColorVariationOf(ColorCode.Soil, ColorVariation);
				case BaseType.Unbreakable: return Maximinus.Utils.ColorVariationOf(ColUnbreakable, ColorVariation / 2);
				case BaseType.Gold: return Maximinus.Utils.ColorVariationOf(ColorCode.Gold, ColorVariation * 1.5f);
				case BaseType.Diam1: return Maximinus.Utils.ColorVariationOf(ColorCode.Diam1, ColorVariation);
				case BaseType.Diam2: return Maximinus.Utils.ColorVariationOf(ColorCode.Diam2, ColorVariation);
				case BaseType.Diam3: return Maximinus.Utils.ColorVariationOf(ColorCode.Diam3, ColorVariation);
				case BaseType.Diam4: return Maximinus.Utils.ColorVariationOf(ColorCode.Diam4, ColorVariation);
				case BaseType.Coal: return Maximinus.Utils.ColorVariationOf(ColorCode.Coal, ColorVariation);
				// Types not listed are treated as empty, so the solid, liquid or background color
				// shows instead.
				default: return BaseColor(BaseType.None);
			}
		}

		static Color SolidColor(int solidIndex)
		{
			if (solidIndex == -1)
				return Color.Transparent;

			return Maximinus.Utils.ColorVariationOf(DynamicItem.items[solidIndex].MapColor, ColorVariation / 2);
		}

		/// <summary>
		/// Returns the color of the first filled liquid slot in row-major order, or transparent
		/// when all four are empty.
		/// </summary>
		static Color LiquidColor(int[,] liquidIndexes)
		{
			for (int i = 0; i < 2; ++i)
				for (int j = 0; j < 2; ++j)
				{
					int index = liquidIndexes[i, j];
					if (index != -1)
						return DynamicItem.items[index].color;
				}
			return Color.Transparent;
		}

		public override void Update(GameTime gameTime)
		{
			if (Level.Instance == null || !Level.Instance.Loaded)
				return;

			base.Update(gameTime);

			// While the pan timer runs, focus moves linearly from transitionStart to
			// transitionEnd, and zoom shrinks where needed to keep the window inside the map.
			if (focusOnPlayerTimer.Started)
			{
				float ratio = (float)focusOnPlayerTimer.ElapsedRatio(gameTime);

				focus = Maximinus.Utils.LerpPoint(transitionStart, transitionEnd, ratio);
				UpdateZoom(true);

				if (ratio >= 1)
					focusOnPlayerTimer.Stop();
			}

			// The unroll starts only after the texture is ready and the fade-in has finished; once
			// discarded it rolls back, and the map hides when the unroll reaches 0.
			TransitionUnroll.Shown = textureReady && Transition == 1f && !discarded;
			if (discarded && TransitionUnroll.Transition == 0)
				Shown = false;
		}

		/// <summary>
		/// Clamps focus so the window stays inside the map, then places the window around it.
		/// Example: width 120 on a map 200 wide keeps focus.X in 60..140 and sets texSrcRect.X =
		/// focus.X - 60.
		/// </summary>
		void UpdateFocus()
		{
			focus.X = Math.Max(focus.X, texSrcRect.Width / 2);
			focus.X = Math.Min(focus.X, MapSize.X - texSrcRect.Width / 2);
			focus.Y = Math.Max(focus.Y, texSrcRect.Height / 2);
			focus.Y = Math.Min(focus.Y, MapSize.Y - texSrcRect.Height / 2);

			texSrcRect.X = focus.X - texSrcRect.Width / 2;
			texSrcRect.Y = focus.Y - texSrcRect.Height / 2;
		}

		void UpdateZoom(bool isJumpFromPreviousFocusPosition)
		{
			// Caps zoom at twice the distance from focus to the nearest edge. Example: focus
			// (30,100) on a 200x300 map gives min(60, 200, 340, 400) = 60.
			if (isJumpFromPreviousFocusPosition)
			{
				int diff = Math.Min(focus.X * 2, focus.Y * 2);
				diff = Math.Min(diff, (MapSize.X - focus.X) * 2);
				diff = Math.Min(diff, (MapSize.Y - focus.Y) * 2);
				zoomWidth = Math.Min(zoomWidth, diff);
			}
			zoomWidth = Math.Max(zoomWidth, zoomWidthMinimum);
			// Maximum is applied last, so on a map shorter than zoomWidthMinimum the window still
			// fits.
			zoomWidth = Math.Min(zoomWidth, zoomWidthMaximum);
			texSrcRect.Width = zoomWidth;
			texSrcRect.Height = texSrcRect.Width;

			UpdateFocus();
		}

		public void HandleInput(Vector2 stick, Vector2 triggers)
		{
			if (stick != Vector2.Zero && MaximinusGame.CurrentFrame % 2 == 0)
			{
				// Pan step grows with zoom, from 1 to 8 cells. Example: zoom 60% of the way from
				// minimum to maximum gives ratio 0.4 and step (int)Lerp(1,8,0.4) = 3.
				int step = (int)MathHelper.Lerp(1, 8, Maximinus.Utils.clampRatio(-0.2f + (float)(zoomWidth - zoomWidthMinimum) / (float)(zoomWidthMaximum - zoomWidthMinimum)));

				// Axes under 0.2 are ignored; Y is subtracted because stick up is positive while
				// texture rows run downward.
				focus.X += step * (Math.Abs(stick.X) < 0.2f ? 0 : Math.Sign(stick.X));
				focus.Y -= step * (Math.Abs(stick.Y) < 0.2f ? 0 : Math.Sign(stick.Y));
				UpdateFocus();
			}

			if (triggers != Vector2.Zero)
			{
				// Each trigger changes the width by 2 per call: X widens the view and Y narrows
				// it.
				zoomWidth += 2 * Math.Sign(triggers.X);
				zoomWidth -= 2 * Math.Sign(triggers.Y);
				UpdateZoom(false);
			}
		}

		public void HandleInput(Buttons b)
		{
			// Input is ignored while the pan to the player is animating.
			if (focusOnPlayerTimer.Started)
				return;

			if (Shown)
			{
				if (b == Buttons.LeftShoulder || b == Buttons.B)
				{
					// Update then rolls the map back up and hides it.
					discarded = true;
				}
				else if (b == Buttons.A)
				{
					transitionEnd = CameraBoulder.Instance.WorldPosToLevelPos(Maximinus.Utils.Vec2ToPoint(Statics.mainChar.Position));
					if (focus != transitionEnd)
					{
						transitionStart = focus;

						var dist = Vector2.Distance(Maximinus.Utils.PointToVec2(transitionStart), Maximinus.Utils.PointToVec2(transitionEnd));
						// Pan duration scales with distance; for example, 300 cells gives 2.
						var duration = (int)dist / 150f;

						focusOnPlayerTimer.Reset(MaximinusGame.gameTime, duration);
					}
				}
			}
			else
			{
				if (b == Buttons.LeftShoulder)
				{
					// Opening is allowed only while gameplay updates are running.
					if (Statics.UpdateGameplay)
						Shown = true;
				}
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (Transition > 0)
			{
				MaximinusGame.Draw2D.FullScreenOverlay(Color.Black * Transition * 0.6f);

				// Left strip of the background, UnrollStart pixels wide, never moves.
				MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, new Rectangle(destRectBorders.X, destRectBorders.Y, UnrollStart, destRectBorders.Height),
					new Rectangle(TexBG.X, TexBG.Y, UnrollStart, TexBG.Height), Color.White * Transition);

				// The rolling part takes its pixels from the right end of the art and widens with
				// a smoothstep of the unroll, from Width - UnrollEnd at 0 up to Width -
				// UnrollStart at 1, so it appears to slide out from the left.
				int animationWidth = (int)((UnrollEnd - UnrollStart) * MathHelper.SmoothStep(0, 1, TransitionUnroll.Transition));
				int currentUnrollWidth = destRectBorders.Width - UnrollEnd + animationWidth;
				var rect = new Rectangle(destRectBorders.X + UnrollStart, destRectBorders.Y, currentUnrollWidth, destRectBorders.Height);
				MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, rect,
					new Rectangle(TexBG.X + TexBG.Width - currentUnrollWidth, TexBG.Y, currentUnrollWidth, TexBG.Height),
					Color.White * Transition);

				int insetX = destRectBorders.X + UnrollStart;
				if (!textureReady)
					return;

				Color finalColor = Color.White;

				Rectangle destRectMap_ = destRectMap;
				// The map slides by the amount still rolled up and is cut at insetX; the source
				// rectangle keeps the matching right-hand share of the window so the image is
				// clipped, not squeezed.
				destRectMap_.X -= (UnrollEnd - UnrollStart - animationWidth);
				int diffX;
				if (destRectMap_.X + destRectMap_.Width > insetX)
				{
					diffX = insetX - destRectMap_.X;
					if (diffX > 0)
					{
						destRectMap_.X += diffX;
						destRectMap_.Width -= diffX;
					}
					else
						diffX = 0;
					float ratioX = (float)(destRectMap_.Width) / (float)destRectMap.Width;
					int xInTexture = (int)(texSrcRect.Width * ratioX);
					MaximinusGame.Draw2D.SpriteBatch.Draw(textureTrans, destRectMap_, new Rectangle(texSrcRect.X + texSrcRect.Width - xInTexture, texSrcRect.Y, xInTexture, texSrcRect.Height), finalColor);
				}

				// The pulsing highlight mask is drawn only when fully unrolled, sampling the same
				// window from the lower half of the texture.
				if (TransitionUnroll.Transition == 1f)
					MaximinusGame.Draw2D.SpriteBatch.Draw(textureTrans, destRectMap, new Rectangle(texSrcRect.X, texSrcRect.Y + MapSize.Y, texSrcRect.Width, texSrcRect.Height), Color.White * MaximinusGame.PulsingRatioSmooth(gameTime, 1) * 0.5f);

				// The inner border art is shifted and clipped the same way as the map.
				Rectangle destRectBorders_ = destRectBorders;
				destRectBorders_.X -= (UnrollEnd - UnrollStart - animationWidth);
				diffX = insetX - destRectBorders_.X;
				if (diffX > 0)
				{
					destRectBorders_.X += diffX;
					destRectBorders_.Width -= diffX;
				}
				else
					diffX = 0;
				float ratioX_ = (float)(destRectBorders_.Width) / (float)destRectBorders.Width;
				int xInTexture_ = (int)(TexInsideBorders.Width * ratioX_);
				MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, destRectBorders_, new Rectangle(TexInsideBorders.X + TexInsideBorders.Width - xInTexture_, TexInsideBorders.Y, xInTexture_, TexInsideBorders.Height), finalColor);

				// Face marker is drawn only when the player's cell lies inside the visible window.
				if (Math.Abs(myPos.X - focus.X) < (zoomWidth / 2 + 1) && Math.Abs(myPos.Y - focus.Y) < (zoomWidth / 2 + 1))
				{
					float faceScale = 1 + 0.5f * MaximinusGame.PulsingRatioSmooth(gameTime, 1);

					// Offset in cells from focus, times pixels per cell (destRectMap.Width /
					// zoomWidth), plus 0.5 to aim at the cell's center.
					Vector2 focusDrawPos = Maximinus.Utils.PointToVec2(destRectMap.Center) +
						Vector2.UnitX * (((float)myPos.X - focus.X + 0.5f) / ((float)zoomWidth / (float)destRectMap.Width)) +
						Vector2.UnitY * (((float)myPos.Y - focus.Y + 0.5f) / ((float)zoomWidth / (float)destRectMap.Height));
					focusDrawPos.X -= (UnrollEnd - UnrollStart - animationWidth);

					// Hidden while still left of the unrolled edge.
					if (focusDrawPos.X > insetX)
					{
						MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, focusDrawPos, TexFace, finalColor, 0, originFace, faceScale, flip, 0);
					}
				}
			}
		}
	}
}
