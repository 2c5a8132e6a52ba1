/*
 * Loads and plays the game's sound effects in three groups and starts the background music.
 * One-shot effects are fired and forgotten. Each "no double" effect owns a single instance that is
 * restarted only once it has stopped. Looping effects are started silently at load and then faded
 * in or out on every Update, following the public SFXloopStatuses flags that other code sets.
 * LoadContent must run before any Play call or Update, because it fills the lists those methods
 * index by enum value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;
using Maximinus.Audio;

namespace Boulder
{
	public class AudioBoulder
	{
		private const float SFXVolume = 0.75f;
		private const float SongVolume = 0.5f;

		public enum SFXID
		{
			RPGLaunch,
			DoorChange,
			Drown,
			Plouf,
			Crushed,
			Burnt,
			GrapplinLaunch,
			GrapplinStop,
			Error,
			Menu,
			WorldRotating,
			BlockCreating,
			TNTExplosion,
			RPGExplosion,
			ExitLocating,
			ExitReached,
			Parachute,
			Phone
		}

		public enum SFXLOOPID
		{
			Warning,
			Fuse,
			JetPackThrust
		}

		public enum SFXNoDoubleID
		{
			Jumping,
			Mining,
			MiningUnbreakable,
			Cash,
			ExitInSight,
		}

		/// <summary>
		/// Indexed by the integer value of SFXID, so each list position matches its enum member;
		/// the other two lists follow the same rule with their own enums.
		/// </summary>
		private static List<SoundEffect> SFX;

		private static List<SoundEffectInstance> SFXloops;

		private static List<SoundEffectInstance> SFXNoDoubles;

		/// <summary>
		/// One flag per SFXLOOPID: true asks Update to fade that loop in, false asks it to fade the
		/// loop out and then stop it.
		/// </summary>
		public static List<bool> SFXloopStatuses;

		public static void LoadContent()
		{
			SFX = new List<SoundEffect>();
			SFXloops = new List<SoundEffectInstance>();
			SFXNoDoubles = new List<SoundEffectInstance>();
			SFXloopStatuses = new List<bool>();

			// The loop walks enum values from 0 upward until one is undefined, so each enum must
			// stay numbered 0, 1, 2… without gaps, and each asset file must be named after its
			// enum member.
			for(int i = 0; Enum.IsDefined(typeof(SFXID), i); i++)
			{
				SFX.Add(MaximinusGame.ContentManager.Load<SoundEffect>("Audio/SFX/" + ((SFXID)i).ToString()));
			}

			for(int i = 0; Enum.IsDefined(typeof(SFXNoDoubleID), i); i++)
			{
				SFXNoDoubles.Add(MaximinusGame.ContentManager.Load<SoundEffect>("Audio/SFX/" + ((SFXNoDoubleID)i).ToString()).CreateInstance());
				SFXNoDoubles[SFXNoDoubles.Count - 1].IsLooped = false;
				SFXNoDoubles[SFXNoDoubles.Count - 1].Volume = SFXVolume;
				SFXNoDoubles[SFXNoDoubles.Count - 1].Stop();
			}

			for(int i = 0; Enum.IsDefined(typeof(SFXLOOPID), i); i++)
			{
				SFXloops.Add(MaximinusGame.ContentManager.Load<SoundEffect>("Audio/SFX/" + ((SFXLOOPID)i).ToString()).CreateInstance());
				SFXloops[SFXloops.Count - 1].IsLooped = true;
				// Loops are started at once but at zero volume, so Update only has to raise the
				// volume to make one heard.
				SFXloops[SFXloops.Count - 1].Play();
				SFXloops[SFXloops.Count - 1].Volume = 0;

				SFXloopStatuses.Add(false);
			}

			string loadPath = "Audio/";

			List<string> songNames = new List<string>();

			songNames.Add("bigblues");
			songNames.Add("AS-AcousticBlues");

			SongPlaylist.LoadContent(loadPath, songNames, SongVolume, 40);
		}

		public static void PlaySFX(SFXID id)
		{
			SFX[(int)id].Play(SFXVolume, 0, 0);
		}

		public static void PlaySFX(SFXNoDoubleID noLoopID)
		{
			// An instance that is still playing is left alone, so quick repeated requests do not
			// stack copies of the same sound.
			if(SFXNoDoubles[(int)noLoopID].State != SoundState.Playing)
			{
				SFXNoDoubles[(int)noLoopID].Play();
			}
		}

		public static void Update()
		{
			// Music is muted while the quit confirmation has any transition above 0, or while a
			// loaded level has the character within 750 units of the end door's center.
			SongPlaylist.Muted = (Menus.ConfirmQuit.Transition.Transition > 0) || (Level.Instance != null && Level.Instance.Loaded && Vector2.Distance(Statics.mainChar.Position, SpecialItem.DoorEndPos) < 750);

			for(int i = 0; i < SFXloops.Count; i++)
			{
				// The fuse loop passes 1 as the rate argument of its volume ramps, where every
				// other loop passes 30.
				int transitionMultiplier = i == (int)SFXLOOPID.Fuse ? 1 : 30;

				// Whenever gameplay is not updating, every loop is told to fade out.
				if(!Statics.UpdateGameplay)
					SFXloopStatuses[i] = false;

				//Drowning low volumes does not work on an emu
				if(SFXloopStatuses[i])
				{

					// A loop that was stopped after a full fade-out is restarted at zero volume
					// before it ramps up again.
					if(SFXloops[i].State != SoundState.Playing)
					{
						SFXloops[i].Play();
						SFXloops[i].Volume = 0;
					}

					if(SFXloops[i].Volume < SFXVolume)
					{
						SFXloops[i].Volume = Utils.incrementRatio(SFXloops[i].Volume, transitionMultiplier);
						SFXloops[i].Volume = Math.Max(SFXloops[i].Volume, SFXVolume);
					}
				}
				else
				{
					if(!SFXloopStatuses[i])
					{
						// Volume is lowered step by step, and the instance is stopped only once
						// the volume is exactly 0.
						if(SFXloops[i].Volume != 0)
							SFXloops[i].Volume = Utils.decrementRatio(SFXloops[i].Volume, transitionMultiplier);
						else
						{
							if(SFXloops[i].State == SoundState.Playing)
								SFXloops[i].Stop();
						}
					}
				}
			}
		}
	}
}
