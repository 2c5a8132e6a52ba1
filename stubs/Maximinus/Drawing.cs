// Stands in for the Maximinus engine: 2D drawing helpers, built on MonoGame.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
	public class Drawing2D
	{
		public GraphicsDevice Device;
		public SpriteBatch SpriteBatch;
		public SpriteFont Font, FontTitle;
		public Point ScreenSizePoint;
		public Vector2 ScreenSize;
		public Texture2D BlankTex;

		public Drawing2D(GraphicsDevice device)
		{
			Device = device;
			SpriteBatch = new SpriteBatch(device);
			ScreenSizePoint = new Point(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
			ScreenSize = ScreenSizePoint.ToVector2();
			BlankTex = new Texture2D(device, 1, 1);
			BlankTex.SetData(new[] { Color.White });
		}

		public static Vector2 RoundFloatPos(Vector2 v)
		{
			return new Vector2(MathF.Round(v.X), MathF.Round(v.Y));
		}

		public void DrawString(string text, Vector2 pos, Color color, float scale = 1f)
		{
			SpriteBatch.DrawString(Font, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}

		public void DrawStringWithSelectEffect(string text, Vector2 pos, Color back, Color front, float scale = 1f, float shift = 1f)
		{
			SpriteBatch.DrawString(Font, text, RoundFloatPos(pos) + Vector2.One * 2f * shift, back, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			SpriteBatch.DrawString(Font, text, RoundFloatPos(pos), front, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}

		public void DrawStringWithSelectEffect(StringBuilder text, Vector2 pos, Color back, Color front, float scale = 1f, float shift = 1f)
		{
			SpriteBatch.DrawString(Font, text, RoundFloatPos(pos) + Vector2.One * 2f * shift, back, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			SpriteBatch.DrawString(Font, text, RoundFloatPos(pos), front, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}

		public void FullScreenOverlay(Color color)
		{
			SpriteBatch.Draw(BlankTex, new Rectangle(Point.Zero, ScreenSizePoint), color);
		}
	}

	public static class FadeToBlack
	{
		public static void FadeRectangle(Drawing2D draw2D, Vector2 centre, float ratio, float depth)
		{
			Vector2 topLeft = centre - draw2D.ScreenSize / 2f;
			draw2D.SpriteBatch.Draw(draw2D.BlankTex, new Rectangle(topLeft.ToPoint(), draw2D.ScreenSizePoint), null, Color.Black * ratio, 0f, Vector2.Zero, SpriteEffects.None, depth);
		}
	}

	public static class CustomDigits
	{
		static Texture2D texture;
		static Rectangle digits;

		public static void LoadContent(Texture2D tex, Rectangle digitsStrip)
		{
			texture = tex;
			digits = digitsStrip;
		}

		public static void Draw(int value, Vector2 centre, Color color, float scale)
		{
			string s = value.ToString();
			int w = digits.Width / 10;
			Vector2 pos = centre - new Vector2(w * s.Length, digits.Height) * scale / 2f;
			foreach (char c in s)
			{
				if (char.IsDigit(c))
				{
					Rectangle src = new Rectangle(digits.X + (c - '0') * w, digits.Y, w, digits.Height);
					MaximinusGame.Draw2D.SpriteBatch.Draw(texture, pos, src, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				}
				pos.X += w * scale;
			}
		}
	}

	public class ParticleSystem2D
	{
		static Vector2 screenSize, center;

		public static void SetOffsetPositions(Vector2 screen, Vector2 worldCenter)
		{
			screenSize = screen;
			center = worldCenter;
		}

		public static void UpdateOffset_Center(Vector2 worldCenter)
		{
			center = worldCenter;
		}

		protected static Vector2 WorldToScreen(Vector2 worldPos)
		{
			return worldPos - center + screenSize / 2f;
		}
	}

	public class PixelCustomParticlesSystem2D : ParticleSystem2D
	{
		const float LifeTime = 1f;
		readonly float speed;
		readonly List<(Vector2 pos, Vector2 velo, Color color, float age)> particles = new List<(Vector2, Vector2, Color, float)>();

		public PixelCustomParticlesSystem2D(float speed, int maxCount)
		{
			this.speed = speed;
		}

		public void AddParticlesColor(Vector2 worldPos, int count, Color color)
		{
			lock (particles)
			{
				for (int i = 0; i < count; i++)
				{
					Vector2 velo = MyMath.VectorNormFromAngleRad(Utils.RandomRatio * MathHelper.TwoPi) * speed * (0.3f + 0.7f * Utils.RandomRatio);
					particles.Add((worldPos, velo, color, 0f));
				}
			}
		}

		public void DrawManual(GameTime gameTime)
		{
			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			lock (particles)
			{
				for (int i = particles.Count - 1; i >= 0; i--)
				{
					var p = particles[i];
					p.age += dt;
					if (p.age >= LifeTime)
					{
						particles.RemoveAt(i);
						continue;
					}
					p.velo.Y += 0.3f;
					p.pos += p.velo;
					particles[i] = p;
					MaximinusGame.Draw2D.SpriteBatch.Draw(MaximinusGame.Draw2D.BlankTex, Drawing2D.RoundFloatPos(WorldToScreen(p.pos)), null, p.color * (1f - p.age / LifeTime), 0f, Vector2.Zero, 3f, SpriteEffects.None, 0f);
				}
			}
		}
	}
}
