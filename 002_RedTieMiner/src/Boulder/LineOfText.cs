/*
 * A text line that caches its measured size so Draw can center it on a point. It draws either with
 * the select effect in ColorBack and ColorFront or in plain white, and both ways are faded by a
 * transition factor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder
{
	public class LineOfText
	{
		bool selected;
		string value;
		Vector2 size;

		public LineOfText(string valueParam, bool selected, Color ColorBack, Color ColorFront)
		{
			ChangeValue(valueParam, selected, ColorBack, ColorFront);
		}

		/// <summary>
		/// Keeps the current selection state and colors, changing only the text.
		/// </summary>
		public void ChangeValue(string valueParam)
		{
			ChangeValue(valueParam, selected, ColorBack, ColorFront);
		}

		public void ChangeValue(string valueParam, bool selected, Color ColorBack, Color ColorFront)
		{
			this.selected = selected;
			this.ColorBack = ColorBack;
			this.ColorFront = ColorFront;

			this.value = valueParam;

			// Measured on every change so size always matches the current text for centering.
			this.size = MaximinusGame.Draw2D.Font.MeasureString(value);
		}

		public void Draw(Vector2 centerPos)
		{
			Draw(centerPos, 1);
		}

		public void Draw(Vector2 centerPos, float transition)
		{
			if (selected)
				MaximinusGame.Draw2D.DrawStringWithSelectEffect(value, centerPos - size / 2, ColorBack * transition, ColorFront * transition, 1, 1);
			else
				MaximinusGame.Draw2D.DrawString(value, centerPos - size / 2, Color.White * transition);
		}

		public Color ColorBack;

		public Color ColorFront;
	}

}
