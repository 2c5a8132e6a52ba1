using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Boulder;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RedTieMiner.Tests
{
	/// <summary>
	/// Runs the one real game of the test process frame by frame, 1/60 s a frame, and plays it with the keyboard
	/// that stands in for pad one. The level's cells are updated here, once a frame, the way Level.UpdateThread does.
	/// </summary>
	public static class Play
	{
		const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		/// <summary>
		/// Integer ticks: 10,000,000 / 60 = 166,666 ticks, so each frame is just under 1/60 s.
		/// </summary>
		static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
		static readonly MethodInfo update = typeof(Main).GetMethod("Update", Hidden);
		static readonly MethodInfo draw = typeof(Main).GetMethod("Draw", Hidden);
		/// <summary>
		/// MonoGame's internal Threading.Run runs graphics work queued for the main thread. No real
		/// game loop runs here to do it.
		/// </summary>
		static readonly MethodInfo runQueuedGraphics = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", Hidden);
		static Main game;
		static TimeSpan total;
		static bool locksHeld;

		public static Main Game
		{
			get
			{
				if (game == null)
				{
					// The first use creates and starts the game, then steps frames until all
					// content is loaded.
					game = new Main();
					game.RunOneFrame();
					Until(() => MaximinusGame.ContentLoadFinished, 3000);
				}
				return game;
			}
		}

		/// <summary>
		/// MonoGame's private list of pressed keys; adding or removing a key here holds or releases
		/// it.
		/// </summary>
		static List<Keys> Keyboard { get { return (List<Keys>)typeof(Microsoft.Xna.Framework.Input.Keyboard).GetField("_keys", Hidden).GetValue(null); } }

		public static void Frame()
		{
			// total is advanced first, so the first frame already reports one step of total time.
			GameTime gameTime = new GameTime(total += Step, Step);
			update.Invoke(Game, new object[] { gameTime });
			draw.Invoke(Game, new object[] { gameTime });
			runQueuedGraphics.Invoke(null, null);
			UpdateCells();
		}

		static void UpdateCells()
		{
			bool loaded = Level.Instance != null && Level.Instance.Loaded;
			// Holds every lock in Locks_LevelInstance for as long as a loaded level exists,
			// entering on the frame it appears and exiting on the frame it goes. locksHeld keeps
			// each Enter paired with exactly one Exit.
			if (loaded != locksHeld)
			{
				foreach (object o in Level.UpdateThread.Locks_LevelInstance)
				{
					if (loaded)
					{
						Monitor.Enter(o);
					}
					else
					{
						Monitor.Exit(o);
					}
				}
				locksHeld = loaded;
			}
			if (loaded && !Menus.deferredMainMenu && Statics.UpdateGameplay)
			{
				// Updates the cells with dividers 0, 1 and 2 each frame.
				for (int divider = 0; divider < 3; divider++)
				{
					Level.Instance.Update(divider);
				}
			}
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Frame();
			}
		}

		/// <summary>Steps frames until the condition holds; fails past the given number of frames.</summary>
		public static void Until(Func<bool> condition, int maxFrames)
		{
			// The condition is checked before each frame, so a condition that already holds costs
			// no frame.
			for (int i = 0; !condition(); i++)
			{
				Assert.True(i < maxFrames, "condition not reached in " + maxFrames + " frames");
				Frame();
			}
		}

		public static void Hold(Keys key)
		{
			Keyboard.Add(key);
		}

		public static void Release(Keys key)
		{
			Keyboard.Remove(key);
		}

		/// <summary>Presses and releases a key, a few frames each.</summary>
		public static void Press(Keys key)
		{
			// The key is held for 3 frames and then released for 3, so the game sees both the
			// press and the release.
			Hold(key);
			Frames(3);
			Release(key);
			Frames(3);
		}

		public static void Start()
		{
			// On the first start, the splash screen must end, and then A is pressed on the
			// keyboard that stands in for pad one.
			if (!Statics.input.PadIndexFound)
			{
				Until(() => MaximinusGame.SplashScreenFinished(Main.splashStareTime, Main.splashTransitionTime), 600);
				Press(Keys.A);
			}
		}

		/// <summary>Releases all keys and closes every menu, the shop, the map and the tool bag.</summary>
		public static void CloseAll()
		{
			// A key left held by an earlier test would otherwise leak into this one.
			Keyboard.Clear();
			Frame();
			foreach (Menus menu in new[] { Menus.Pause, Menus.ConfirmQuit, Menus.ConfirmRestartLevel, Menus.EndLevel, Menus.EndLastLevel, Menus.ChooseLevel, Menus.Credits })
			{
				menu.Transition.Shown = false;
			}
			Shop.Instance.Shown = false;
			Map.Instance.Shown = false;
			GUI.ToolList.Instance.Shown = false;
			Menus.deferredMainMenu = Menus.deferredRestartLevel = false;
		}

		/// <summary>Loads level n (-2: the intro) as the level choice does and waits until it is played.</summary>
		public static void ToLevel(int n)
		{
			Start();
			CloseAll();
			Level before = Level.Instance;
			Menus.DeferredLoadAndStartLevel(n, Menus.MainMenu);
			// Also waits until the miner stands on the ground, so control starts from rest.
			Until(() => Level.Instance != before && Level.Instance.Loaded && Statics.UpdateGameplay && Statics.mainChar.HasFeetOnTheGround, 1200);
		}

		/// <summary>Goes on in level n if it is played, else loads it.</summary>
		public static void InLevel(int n)
		{
			Start();
			CloseAll();
			if (Level.Instance == null || !Level.Instance.Loaded || Level.Instance.LevelNumber != n)
			{
				ToLevel(n);
			}
			Until(() => Statics.UpdateGameplay, 100);
		}

		/// <summary>Leaves the level as the pause menu's MAIN MENU does and waits for the main menu.</summary>
		public static void ToMainMenu()
		{
			Start();
			CloseAll();
			if (Level.Instance != null)
			{
				Main.fadeToBlackChange.Shown = true;
				Menus.deferredMainMenu = true;
			}
			// With no level loaded, this only waits for the main menu to be fully shown.
			Until(() => Level.Instance == null && Menus.MainMenu.Transition.Transition == 1, 600);
		}

		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, Hidden | BindingFlags.Public).GetValue(o);
		}

		public static void HoldFor(Keys key, int frames)
		{
			Hold(key);
			Frames(frames);
			Release(key);
			// One more frame so the release is seen.
			Frame();
		}
	}
}
