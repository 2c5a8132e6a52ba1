/*
 * Runs the game loop: Update and Draw wait for content loading, then drive menus, audio, input
 * and, once a level is loaded, mining cash, the character and the gameplay pause timer. Draw
 * renders the backdrop, level, mined items, character, shop and map into an off-screen render
 * target, then draws that target onto the screen rotated around its centre by the world launch
 * progress. The GUI, menus, fade, load bar, splash and level title are drawn afterwards, so they
 * never rotate. The static transitions fadeToBlackChange and loadBarChange are set in Draw and
 * read by the load bar and fade helpers.
 */
using System;

using MaximinusDataTypes;
using Maximinus;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Threading;


namespace Boulder
{
	public class Main : MaximinusGame
	{
		public const float splashStareTime = 4.0f;
		public const float splashTransitionTime = 1.0f;

		RenderTarget2D renderLevelAndItems;
		public static ObjDrawUpdateWithTransition fadeToBlackChange;
		public static ObjDrawUpdateWithTransition loadBarChange;

		public Main()
			: base(ID.TIE_RED_MINER, 1280, "GAMENAME", new Maximinus.Threading.ThreadTaskDelegate(ContentLoad.Callback), 1.7777778f, false, true, false, false, false, false, false, new Maximinus.Camera3D.Setup(false))
		{
			// we really want core 1 for renders !
			// use core 0 & 2 for logic
			Thread.CurrentThread.SetProcessorAffinity(new int[] { 1 });
		}

		protected override void Initialize()
		{
			// Affinity is set again here because Initialize runs on the thread that drives Update
			// and Draw.
			Thread.CurrentThread.SetProcessorAffinity(new int[] { 1 });

			// init here what we need at 60 FPS
			// (in Main Thread)
			// before first call of Update and Draw
			base.Initialize();

			fadeToBlackChange = new ObjDrawUpdateWithTransition(0.5f, false, true, false);
			loadBarChange = new ObjDrawUpdateWithTransition(0.5f, false, true, false);

			// create RenderTargets

			renderLevelAndItems = new RenderTarget2D(Draw2D.Device, Draw2D.ScreenSizePoint.X, Draw2D.ScreenSizePoint.Y);
		}

		protected override void Update(GameTime gameTime)
		{
			base.StartOfFrame(gameTime);

			bool beginEnd = false;
			if (ContentLoadFinished)
			{
				Debug_TimeRuler_BeginMark(1, "UPDATE", Color.White);
				beginEnd = true;

				// The main menu is re-enabled only when no level exists, no menu or level load is
				// pending, and a controller has been found.
				if (Level.Instance == null &&
				 	!Menus.MainMenu.Transition.Shown &&
					!Menus.ConfirmQuit.Transition.Shown &&
					Menus.deferredLoadAndStartLevel == -1 &&
					Statics.input.PadIndexFound &&
					!Menus.ChooseLevel.Transition.Shown &&
					!Menus.Credits.Transition.Shown)
				{
					Menus.MainMenu.Enable();
				}

				AudioBoulder.Update();
				Statics.input.Update(gameTime);

				// Mining cash is credited before the character updates, and only while a fully
				// loaded level exists.
				if (Level.Instance != null &&
					Level.Instance.Loaded)
				{
					CellMineLogic.Instance.Update();
					Statics.mainChar.Update(gameTime);
					Maximinus.Timer.UpdateGameplayPause(Statics.UpdateGameplay);
				}
			}

			// The base update runs even before content loading finishes.
			base.Update(gameTime);

			if (beginEnd)
			{
				Debug_TimeRuler_EndMark(1, "UPDATE");
			}
		}

		protected override void Draw(GameTime gameTime)
		{
			// separate gameplay level items & characters from backdrops
			// so we can then rotate its RT without rotating the backdrops
			Draw2D.Device.SetRenderTarget(renderLevelAndItems);

			bool beginEnd = false;
			if (ContentLoadFinished)
			{
				Debug_TimeRuler_BeginMark(1, "DRAW", Color.Turquoise);
				beginEnd = true;
			}

			base.GraphicsDevice.Clear(Color.Black);

			Draw2D.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);
			// let the game stay animated while loading!
			if (ContentLoadFinished)
			{
				if (Level.Instance == null ||
					Level.Instance.Loaded == false)
				{
					// With no ready level, the load bar shows while a level load is deferred or
					// the current level is still loading.
					if (Menus.deferredLoadAndStartLevel != -1 || (Level.Instance != null && Level.Instance.Loaded == false))
					{
						loadBarChange.Shown = true;
					}
					else
					{
						loadBarChange.Shown = false;
					}
				}
				else
				{
					loadBarChange.Shown = Menus.deferredRestartLevel || Menus.deferredLoadAndStartLevel != -1;
					// The fade to black clears only when no restart, return to the main menu or
					// level load is pending.
					if (Menus.deferredRestartLevel == false && Menus.deferredMainMenu == false && Menus.deferredLoadAndStartLevel == -1)
					{
						fadeToBlackChange.Shown = false;
					}
					// don't draw the Level/items here! do it in a RenderTarget (see below)

					Background.Instance.Draw();

					Level.Instance.Draw_Soil_And_Liquids();
					Level.Instance.Draw_Solids_And_Outline();
					Level.Instance.DrawCellSelected();
					CellMineLogic.Instance.Draw();
					SpecialItem.Draw();
					// no draw of main character if the level is in intro, or we'll see 2 moving sensors
					if (WorldRotator.LaunchRatio == 1.0)
					{
						Statics.mainChar.Draw(gameTime);
					}

					Shop.Instance.Draw(gameTime);
					Map.Instance.Draw(gameTime);

					if (Statics.input.PadIndexFound == false)
					{
						Draw2D.DrawString("Press A " + ContentLoadString, new Vector2(100, 100), Color.Red);
					}
				}
			}
			// close spritebatch
			Debug_TimeRuler_BeginMark(2, "D SB END", Color.BlueViolet);
			Draw2D.SpriteBatch.End();
			Debug_TimeRuler_EndMark(2, "D SB END");

			// reset the RT (= the Main Frame Buffer = the screen again!)
			Draw2D.Device.SetRenderTarget(null);
			// after the last R2T used should be clear needed, but we want to see the results here 
			// so keep the clear
			Draw2D.Device.Clear(Color.Black);
			Draw2D.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);

			// Rotation angle is PiOver2*(1-LaunchRatio) times the inverse rotation sign, e.g. a
			// quarter pi at LaunchRatio 0.5, and 0 once the launch is complete.
			Draw2D.SpriteBatch.Draw(renderLevelAndItems, Draw2D.ScreenSize / 2.0f, null, Color.White,
				WorldRotator.LaunchRatio == 1.0 ? 0.0f : MathHelper.PiOver2 * (1f - (float)WorldRotator.LaunchRatio) * WorldRotator.SensRotationInverse,
				Draw2D.ScreenSize / 2.0f, 1f, SpriteEffects.None, 0f);

			if (WorldRotator.LaunchRatio < 1.0)
			{
				Statics.mainChar.Draw(gameTime);
			}

			if (Level.Instance != null &&
				Level.Instance.Loaded)
			{
				GUI.Instance.Draw(Statics.mainChar.oxygenRemaining, Statics.mainChar.Money, Statics.mainChar.swimTransition.Shown);
			}

			// don't bother with waiting levels
			if (ContentLoadFinished)
			{
				Menus.DrawAll();
				DrawFadeToBlack();
				DrawLoadBar();
				base.Draw(gameTime);
			}

			DrawSplashScreen(splashStareTime, splashTransitionTime);
			// end for cpu efficiency (minimize RT swaps)
			Draw2D.SpriteBatch.End();

			// special draw without effects
			if (loadBarChange.Transition > 0)
			{
				Draw2D.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
				Draw2D.SpriteBatch.DrawString(Draw2D.FontTitle, Menus.LevelNameStringBuilder, new Vector2(Draw2D.ScreenSize.X / 2 - 190, Draw2D.ScreenSize.Y * (-0.33f + 0.66f * Utils.clampRatio(loadBarChange.Transition * 1.2f))), Color.White);
				Draw2D.SpriteBatch.End();
			}

			if (beginEnd)
			{
				Debug_TimeRuler_EndMark(1, "DRAW");
			}
		}

		private void DrawLoadBar()
		{
			if (loadBarChange.Transition > 0)
			{
				// Progress stays 0 while a restart or new load is pending, so the first animation
				// frame shows. The frame index is (Length-4)*progress, e.g. 8 for 20 frames at
				// half loaded, so the last three frames are never used for progress.
				float loadingLinear = (Level.Instance == null ||
					Menus.deferredRestartLevel ||
					Menus.deferredLoadAndStartLevel != -1) ? 0f : (float)Utils.clampRatio(Level.Instance.LoadRatio);
				Draw2D.SpriteBatch.Draw(
					ExitLocator.LoadingAnimLayers[(int)((ExitLocator.LoadingAnimLayers.Length - 4) * loadingLinear)].Tex,
					new Vector2(Draw2D.ScreenSize.X / 2, Draw2D.ScreenSize.Y * MathHelper.SmoothStep(1.1f, 0.7f, loadBarChange.Transition)), null, Color.White, 0f,
					new Vector2(
						ExitLocator.LoadingAnimLayers[0].Tex.Width / 2,
						ExitLocator.LoadingAnimLayers[0].Tex.Height / 2),
						5f, SpriteEffects.None, 0f);
			}
		}

		private void DrawFadeToBlack()
		{
			if (fadeToBlackChange.Transition > 0)
			{
				// Transition is scaled by 1.05 and clamped, so the fade is fully opaque from about
				// 0.95 on, eased by SmoothStep.
				FadeToBlack.FadeRectangle(Draw2D, Draw2D.ScreenSize / 2f, Utils.SmoothStep(Utils.clampRatio(fadeToBlackChange.Transition * 1.05f)), 0f);
			}
		}

		/// <summary>
		/// In trial mode three tools are unavailable: double dodge, spring and coal to diamonds;
		/// every tool is available in the full game.
		/// </summary>
		public static bool IsAvailableInTrial(int toolId)
		{
			if (Trial.IsTrial == false)
			{
				return true;
			}
			else
			{
				switch ((Statics.ID)toolId)
				{
					case Statics.ID.TOOL_DOUBLE_DODGE:
					case Statics.ID.TOOL_SPRING:
					case Statics.ID.TOOL_COAL_TO_DIAMONDS:
						return false;
					default:
						return true;
				}
			}
		}
	}
}
