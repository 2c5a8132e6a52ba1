// Stands in for the Maximinus engine: timers, updated/drawn objects, transitions and 2D animations.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MaximinusDataTypes;

namespace Maximinus
{
	public class Timer
	{
		static double pausedSeconds;
		readonly bool pausedWithGameplay;
		double start, duration;

		public bool Started { get; private set; }

		public Timer() : this(false)
		{
		}

		public Timer(bool pausedWithGameplay)
		{
			this.pausedWithGameplay = pausedWithGameplay;
		}

		public static void UpdateGameplayPause(bool updateGameplay)
		{
			if (!updateGameplay)
			{
				pausedSeconds += MaximinusGame.gameTime.ElapsedGameTime.TotalSeconds;
			}
		}

		double Now(GameTime gameTime)
		{
			return gameTime.TotalGameTime.TotalSeconds - (pausedWithGameplay ? pausedSeconds : 0);
		}

		public void Reset(GameTime gameTime, double seconds)
		{
			start = Now(gameTime);
			duration = seconds;
			Started = true;
		}

		public void Stop()
		{
			Started = false;
		}

		public bool IsFinished(GameTime gameTime)
		{
			return ElapsedRatio(gameTime) >= 1;
		}

		public double ElapsedRatio(GameTime gameTime)
		{
			if (!Started || duration <= 0)
			{
				return 1;
			}
			return Math.Clamp((Now(gameTime) - start) / duration, 0, 1);
		}

		public static float Ratio(GameTime gameTime, double start, double duration)
		{
			return (float)Math.Clamp((gameTime.TotalGameTime.TotalSeconds - start) / duration, 0, 1);
		}
	}

	public class ObjDrawUpdate
	{
		static readonly List<ObjDrawUpdate> autoUpdate = new List<ObjDrawUpdate>(), autoDraw = new List<ObjDrawUpdate>();

		public ObjDrawUpdate(bool useAutoUpdate, bool useAutoDraw)
		{
			lock (autoUpdate)
			{
				if (useAutoUpdate)
				{
					autoUpdate.Add(this);
				}
				if (useAutoDraw)
				{
					autoDraw.Add(this);
				}
			}
		}

		internal static ObjDrawUpdate[] Registered(bool forUpdate)
		{
			lock (autoUpdate)
			{
				return (forUpdate ? autoUpdate : autoDraw).ToArray();
			}
		}

		public virtual void Update(GameTime gameTime)
		{
		}

		public virtual void Draw(GameTime gameTime)
		{
		}
	}

	public class ObjDrawUpdateWithTransition : ObjDrawUpdate
	{
		readonly float time;
		bool shown;

		public float Transition { get; private set; }

		public ObjDrawUpdateWithTransition(float time) : this(time, false, true, false)
		{
		}

		public ObjDrawUpdateWithTransition(float time, bool shown, bool useAutoUpdate, bool useAutoDraw) : base(useAutoUpdate, useAutoDraw)
		{
			this.time = time;
			ForceResetWithoutTransition(shown);
		}

		public bool Shown
		{
			get { return shown; }
			set
			{
				if (value != shown)
				{
					shown = value;
					if (value)
					{
						OnShown();
					}
					else
					{
						OnHide();
					}
				}
			}
		}

		public void ForceResetWithoutTransition(bool shown)
		{
			this.shown = shown;
			Transition = shown ? 1 : 0;
		}

		protected virtual void OnShown()
		{
		}

		protected virtual void OnHide()
		{
		}

		public override void Update(GameTime gameTime)
		{
			float step = time > 0 ? (float)gameTime.ElapsedGameTime.TotalSeconds / time : 1;
			Transition = MathHelper.Clamp(Transition + (shown ? step : -step), 0, 1);
		}
	}

	public class Animation2D
	{
		public readonly Layer[] Layers;
		public readonly float FrameTime;
		public readonly bool Loop;

		public int FrameCount { get { return Layers.Length; } }

		public Animation2D(Layer[] layers, float frameTime, bool loop = true)
		{
			Layers = layers;
			FrameTime = frameTime;
			Loop = loop;
		}
	}

	public struct Animation2DPlayer
	{
		double time;

		public Animation2D Animation { get; private set; }

		public int TotalFramesPlayed { get { return Animation == null ? 0 : (int)(time / Animation.FrameTime); } }
		public bool IsFinished { get { return Animation == null || (!Animation.Loop && time >= Animation.FrameCount * Animation.FrameTime); } }
		public bool IsPlaying { get { return !IsFinished; } }
		public int FrameIndex { get { return Animation == null ? 0 : Animation.Loop ? TotalFramesPlayed % Animation.FrameCount : Math.Min(TotalFramesPlayed, Animation.FrameCount - 1); } }
		public Vector2 Origin { get { return Animation == null ? Vector2.Zero : new Vector2(Animation.Layers[0].Tex.Width / 2, Animation.Layers[0].Tex.Height / 2); } }

		public void PlayAnimation(Animation2D animation)
		{
			if (animation != Animation)
			{
				ReplayAnimation(animation);
			}
		}

		public void ReplayAnimation(Animation2D animation)
		{
			Animation = animation;
			time = 0;
		}

		public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, float timeScale)
		{
			Draw(gameTime, spriteBatch, pos, null, timeScale, 0f, SpriteEffects.None, 0f, Color.White, 1f);
		}

		public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, float timeScale, float rotation, SpriteEffects effects, float depth, Color color)
		{
			Draw(gameTime, spriteBatch, pos, null, timeScale, rotation, effects, depth, color, 1f);
		}

		public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, Rectangle source, float timeScale, float rotation, SpriteEffects effects, float depth, Color color)
		{
			Draw(gameTime, spriteBatch, pos, (Rectangle?)source, timeScale, rotation, effects, depth, color, 1f);
		}

		public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, Rectangle? source, float timeScale, float rotation, SpriteEffects effects, float depth, Color color, float scale)
		{
			if (Animation == null)
			{
				return;
			}
			time += gameTime.ElapsedGameTime.TotalSeconds * timeScale;
			spriteBatch.Draw(Animation.Layers[FrameIndex].Tex, pos, source, color, rotation, Origin, scale, effects, depth);
		}

		public void DrawWithVerticalMirror(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, float rotation)
		{
			Draw(gameTime, spriteBatch, pos, null, 1f, rotation, SpriteEffects.None, 0f, Color.White, 1f);
			if (Animation != null)
			{
				spriteBatch.Draw(Animation.Layers[FrameIndex].Tex, pos, null, Color.White, rotation, Origin, 1f, SpriteEffects.FlipHorizontally, 0f);
			}
		}
	}
}
