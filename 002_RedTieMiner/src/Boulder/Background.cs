/*
 * Draws a tiled scrolling backdrop from one sprite-sheet region as three stacked layers, each
 * shifted by the camera focus at a smaller rate.
 */
using System;
using Microsoft.Xna.Framework;
using Maximinus;

namespace Boulder
{
	public class Background
	{
		/// <summary>
		/// Amount of parallax background layers to draw
		/// </summary>
		const int MaxLevel = 3;

		public static Background Instance;
		readonly Rectangle srcRect;

		public Background ()
		{
			// A second construction throws, so the static Instance keeps the first object.
			if (Instance != null) {
				throw new Exception("only one instance supported");
			}
			Instance = this;

			this.srcRect = Textures.Sheet.SourceRectangle("background");
		}

		public void Draw ()
		{
			Draw(0);
		}

		void Draw (int level)
		{
			// Scroll rate falls per layer: 0.9, 0.81 and 0.729 for levels 0 to 2.
			float multiplier = (float)Math.Pow(0.9f, level + 1);

			// Tint runs 1/3, 2/3, then full white, so the last-drawn layer is brightest.
			Color layerColor = Utils.LerpColor(Color.Black, Color.White, (level + 1) / (float)MaxLevel);

			// Wraps the scaled focus into one tile: width 100 and focus X 250 at level 0 gives 225
			// % 100 = 25, so x = -25, and the four draws fill a 2x2 block.
			var origin = Drawing2D.RoundFloatPos(
				Vector2.UnitX * -(multiplier * CameraBoulder.Instance.Focus.X % this.srcRect.Width) +
				Vector2.UnitY * -(multiplier * CameraBoulder.Instance.Focus.Y % this.srcRect.Height));

			MaximinusGame.Draw2D.SpriteBatch.Draw(
				Textures.Sheet.Texture,
				origin,
				this.srcRect,
				layerColor
			);

			MaximinusGame.Draw2D.SpriteBatch.Draw(
				Textures.Sheet.Texture,
				origin + Vector2.UnitX * this.srcRect.Width,
				this.srcRect,
				layerColor
			);

			MaximinusGame.Draw2D.SpriteBatch.Draw(
				Textures.Sheet.Texture,
				origin + Vector2.UnitY * this.srcRect.Height,
				this.srcRect,
				layerColor
			);

			MaximinusGame.Draw2D.SpriteBatch.Draw(
				Textures.Sheet.Texture,
				origin + Vector2.UnitX * this.srcRect.Width + Vector2.UnitY * this.srcRect.Height,
				this.srcRect,
				layerColor
			);

			if (level < MaxLevel - 1) {
				Draw (level + 1);
			}
		}
	}
}
