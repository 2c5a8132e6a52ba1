/*
 * Shows a panel that slides up over a darkened screen, plays a short animation and then shows how
 * many cells separate the character from the level exit. OnLaunch consumes a shot, measures the
 * distance, restarts the shared animation and arms a timer lasting the animation plus four
 * seconds. ActualDraw hides the panel when that timer ends and clears IsCurrentlyLaunched once it
 * is hidden. Activate lets a button release close the panel early after the distance is showing.
 * Direction input is blocked while the panel is at all visible, and gameplay updates resume only
 * when it is fully hidden.
 */
using Maximinus;
using Boulder;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MaximinusDataTypes;

namespace Boulder
{
	class ExitLocator : Tool
	{
		private Maximinus.Timer timer;

		private Rectangle background;
		private Rectangle label;

		private static Animation2DPlayer anim;
		public static Layer[] LoadingAnimLayers;

		private const float scale = 3f;
		/// <summary>
		/// Position of the label and animation relative to the panel centre, already multiplied by
		/// the draw scale.
		/// </summary>
		private readonly Vector2 OffsetAnim = new Vector2(-34f, -29f) * scale;

		private int Distance;

		public override bool InhibitDirection
		{
			get
			{
				return Transition.Transition > 0;
			}
		}

		private Vector2 Offset
		{
			get
			{
				// Added to half the screen, this puts the panel centre at screen height plus scale
				// times a value lerped from h/2 to -h/2. At transition 0 the panel lies just below
				// the bottom edge. At 1 its bottom edge meets the bottom of the screen.
				return Vector2.UnitY * (Maximinus.MaximinusGame.Draw2D.ScreenSize.Y / 2f +
					scale * MathHelper.Lerp(background.Height / 2, -background.Height / 2, Transition.Transition));
			}
		}

		public ExitLocator(string description, int price, float reloadTime, float ratioNeeded)
			: base(ID.ExitLocator, Rectangle.Empty, Rectangle.Empty,true, description, price, reloadTime, ratioNeeded, false)
		{
			timer = new Timer();
			background = Textures.Sheet.SourceRectangle("ExitLocatorBG");
			label = Textures.Sheet.SourceRectangle("ExitLocatorLabel");

			LoadingAnimLayers = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "ExitLocatorInGame").Layers;
			anim.PlayAnimation(new Animation2D(LoadingAnimLayers, 1f / 30f, false));
		}

		public override void Reset()
		{
			base.Reset();

			Transition.ForceResetWithoutTransition(false);
		}

		public override void OnLaunch()
		{
			// If the reload is not ready, nothing else happens: no distance is measured and no
			// panel is shown.
			if (rateOfFire.CanShoot(true))
			{
				rateOfFire.Shoot();
				AudioBoulder.PlaySFX(AudioBoulder.SFXID.ExitLocating);
			}
			else return;

			// The int cast drops any fractional part of the distance.
			Distance = (int)Maximinus.Utils.PointDistance(Statics.mainChar.PosLevel, Level.Instance.EndCell.RealPosInLevel);
			anim.ReplayAnimation(anim.Animation);
			base.OnLaunch();
			IsCurrentlyLaunched = true;
			// The timer is the animation length plus four seconds, e.g. 60 layers at 1/30 s each
			// gives 2 + 4 = 6 seconds.
			timer.Reset(MaximinusGame.gameTime, (anim.Animation.Layers.Length * anim.Animation.FrameTime) + 4);
		}

		public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
		{
			if (Transition.Shown)
			{
				if (timer.IsFinished(MaximinusGame.gameTime))
				{
					Transition.Shown = false;
				}
			}
			else
			{
				if (IsCurrentlyLaunched)
				{
					IsCurrentlyLaunched = false;
				}
			}

			if (Transition.Transition > 0)
			{
				Maximinus.MaximinusGame.Draw2D.FullScreenOverlay(Color.Black * Transition.Transition * 0.6f);
				Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
					MaximinusGame.Draw2D.ScreenSize / 2f + Offset,
					background, Color.White, 0, new Vector2(background.Width / 2, background.Height / 2), scale, SpriteEffects.None, 0);

				Vector2 DrawPos = MaximinusGame.Draw2D.ScreenSize / 2f + Offset + OffsetAnim;

				Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
					DrawPos,
					label, Color.White * 0.95f, 0, new Vector2(label.Width / 2, label.Height / 2), scale, SpriteEffects.None, 0);

				DrawPos += Vector2.UnitY * 20;

				// The animation is drawn only while the panel is fully shown, so it does not
				// advance during the slide. The distance replaces it once it has finished.
				if (Transition.Transition == 1f)
				{
					if (!anim.IsFinished)
					{
						anim.Draw(MaximinusGame.gameTime, Maximinus.MaximinusGame.Draw2D.SpriteBatch,
							DrawPos,
							null, 1, 0, SpriteEffects.None, 0, Color.White * 0.95f, scale);
					}
				}

				if (anim.IsFinished)
				{
					Maximinus.CustomDigits.Draw(Distance,
						DrawPos, Color.White * 0.95f, 5);
				}
			}
		}

		public override void Activate(Maximinus.Utils.Input.PressOrRelease pressOrRelease)
		{
			// Early closing needs a button release, not a press, and only once the distance is
			// visible.
			if (Transition.Shown && IsCurrentlyLaunched && anim.IsFinished && pressOrRelease == Maximinus.Utils.Input.PressOrRelease.Release)
			{
				Transition.Shown = false;
			}

			base.Activate(pressOrRelease);
		}

		public static bool UpdateGameplay
		{
			get
			{
				return Tools[(int)ID.ExitLocator].Transition.Transition == 0;
			}
		}
	}
}
