// Stands in for the Maximinus engine: the game loop, built on MonoGame.
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus.Audio;
using Maximinus.Threading;

namespace Maximinus
{
	public enum ID
	{
		TIE_RED_MINER
	}

	public class MaximinusGame : Game
	{
		public static MaximinusGame Instance;
		public static GameTime gameTime = new GameTime();
		public static int CurrentFrame;
		public static Drawing2D Draw2D;
		public static ContentManager ContentManager;
		public static string ContentLoadString = "";
		public static bool ContentLoadFinished;

		readonly GraphicsDeviceManager graphics;
		readonly ThreadTaskDelegate contentLoad;

		public MaximinusGame(ID id, int width, string title, ThreadTaskDelegate contentLoad, float aspect, bool b1, bool b2, bool b3, bool b4, bool b5, bool b6, bool b7, Camera3D.Setup camera)
		{
			Instance = this;
			this.contentLoad = contentLoad;
			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = width;
			graphics.PreferredBackBufferHeight = (int)Math.Round(width / aspect);
			Window.Title = title;
			// one update a drawn frame: the game moves things in its Draw too
			MaxElapsedTime = TargetElapsedTime;
		}

		protected override void Initialize()
		{
			base.Initialize();
			ContentManager = new ContentManager(Services, "Content");
			Draw2D = new Drawing2D(GraphicsDevice);
			Draw2D.Font = ContentManager.Load<SpriteFont>("Fonts/Font");
			Draw2D.FontTitle = ContentManager.Load<SpriteFont>("Fonts/FontTitle");
			new Thread(() => contentLoad()) { IsBackground = true }.Start();
		}

		public void StartOfFrame(GameTime gt)
		{
			gameTime = gt;
			CurrentFrame++;
		}

		protected override void Update(GameTime gt)
		{
			gameTime = gt;
			if (ContentLoadFinished)
			{
				foreach (ObjDrawUpdate o in ObjDrawUpdate.Registered(true))
				{
					o.Update(gt);
				}
			}
			SongPlaylist.Update();
			base.Update(gt);
		}

		protected override void Draw(GameTime gt)
		{
			foreach (ObjDrawUpdate o in ObjDrawUpdate.Registered(false))
			{
				o.Draw(gt);
			}
			base.Draw(gt);
		}

		public void DrawSplashScreen(float stare, float transition)
		{
			float t = (float)gameTime.TotalGameTime.TotalSeconds;
			if (t < stare + transition)
			{
				float alpha = t < stare ? 1f : 1f - (t - stare) / transition;
				Draw2D.SpriteBatch.Draw(Draw2D.BlankTex, new Rectangle(Point.Zero, Draw2D.ScreenSizePoint), null, Color.Black * alpha, 0f, Vector2.Zero, SpriteEffects.None, 1f);
			}
		}

		public static bool SplashScreenFinished(float stare, float transition)
		{
			return gameTime.TotalGameTime.TotalSeconds >= stare + transition;
		}

		public static float PulsingRatio(GameTime gt, float period)
		{
			float t = (float)(gt.TotalGameTime.TotalSeconds % period) / period;
			return 1f - Math.Abs(2f * t - 1f);
		}

		public static float PulsingRatioSmooth(GameTime gt, float period)
		{
			float t = (float)(gt.TotalGameTime.TotalSeconds % period) / period;
			return 0.5f - 0.5f * MathF.Cos(MathHelper.TwoPi * t);
		}

		public static void Debug_TimeRuler_BeginMark(int bar, string name, Color color)
		{
		}

		public static void Debug_TimeRuler_EndMark(int bar, string name)
		{
		}
	}
}

namespace Maximinus.Camera3D
{
	public class Setup
	{
		public Setup(bool enabled)
		{
		}
	}
}
