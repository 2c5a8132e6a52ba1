/*
 * Wraps a zombie Character as a dynamic level item: it draws and updates that character each
 * frame, keeps the owning cell's zombie registration in step with the character's position, and
 * drives its horizontal input through a small state machine. UpdateAI follows one of three paths.
 * Near the level start it steers the zombie away from the start cell. During the intro it runs
 * scripted behaviour that walks left and eats intro miners. Otherwise it cycles through Rest,
 * Wander, Attack and StuckOnPlayer. After death, the cell is told to drop the zombie on every
 * frame once more than 120 frames have passed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BoulderDataTypes;
using Melradex;

namespace Boulder
{
	public class ZombieDynItem : DynamicItem
	{
		enum State
		{
			Rest,
			Wander,
			Attack,
			StuckOnPlayer,
		}

		const float maxSpeed = 0.25f;
		Character obj;
		State state;
		double stateChangeTime;
		/// <summary>
		/// Captured at the moment of contact so the zombie can be re-placed at the same relative
		/// spot on the player every frame.
		/// </summary>
		Vector2 OffsetStuckOnPlayer;
		/// <summary>
		/// Assigned only on the intro path, which is the only code that reads it.
		/// </summary>
		Character MinerBeingEaten;
		readonly float speed;
		/// <summary>
		/// -1 means no death has been recorded yet; otherwise it holds the frame of the first
		/// update after death.
		/// </summary>
		int deathTime;

		public ZombieDynItem(Cell MyParentCell, Character.Type zombieType)
			: base(MyParentCell, new Rectangle(0, 0, 40, 40), SolidType.Empty, Color.Transparent)
		{
			obj = new Character(false, zombieType);
			obj.myZombieID = ID;
			obj.Reset(PosInLevel);
			// Nudges the character down by one sixth of a 40-pixel cell, about 6.67 pixels.
			obj.PositionChangeTeleport = obj.Position + Vector2.UnitY * 40f * 1f / 6f;

			// In the intro every zombie gets the full 0.25; otherwise the speed falls between
			// 0.125 and 0.25, so a ratio of 0.5 gives 0.1875.
			speed = MathHelper.Lerp(maxSpeed / 2, maxSpeed, Level.IsIntro ? 1f : Utils.RandomRatio);
			OffsetStuckOnPlayer = Vector2.Zero;
			deathTime = -1;

			ChangeState(State.Rest);
		}

		public override void Draw()
		{
			obj.Draw(MelradexGame.gameTime);
		}

		public override void Update()
		{
			// Intro zombies stay frozen, with no update or cell tracking, until the intro starts
			// watching them.
			if (Level.IsIntro && !Intro.V2watchingZombies)
			{
				return;
			}

			obj.Update(MelradexGame.gameTime);
			Cell CurCell = Level.Instance.GetCell(obj.PosLevel);
			// Moves the ID registration from the old cell to the new one before the AI runs, so
			// the cell lookups match where the character now is.
			if (CurCell != MyParentCell)
			{
				MyParentCell.ZombieChange(ID, false);
				MyParentCell = CurCell;
				MyParentCell.ZombieChange(ID, true);
			}

			if (obj.Alive)
			{
				UpdateAI();
			}
			else 
			{
				if (deathTime == -1)
				{
					deathTime = MelradexGame.CurrentFrame;
				}

				// A zombie that died on frame 1000 is dropped from its cell on every frame from
				// 1121 onward.
				if (MelradexGame.CurrentFrame - deathTime > 120)
				{
					MyParentCell.ZombieChange(ID, false);
				}
			}
		}

		public void ChangeGravity(bool sens, Point DataSizeWithGravity)
		{
			obj.ChangeGravity(sens, DataSizeWithGravity);
		}

		#region AI

		void UpdateAI()
		{
			// Contact is tested only outside the intro and only while not already stuck; flip is
			// true when the zombie is left of the player.
			if (!Level.IsIntro && Statics.mainChar.Alive &&
				state != State.StuckOnPlayer)
			{
				Rectangle r = obj.Outline;
				if (r.Intersects(Statics.mainChar.Outline))
				{
					OffsetStuckOnPlayer = obj.Position - Statics.mainChar.Position;
					bool flip = OffsetStuckOnPlayer.X < 0;
					obj.EatPlayer(flip);
					Statics.mainChar.KillZombification(flip);
					ChangeState(State.StuckOnPlayer);
				}
			}

			// The base vector points right at full speed, and each branch below scales it by -1,
			// 0, 1 or a sign.
			Vector2 inputDir = Vector2.UnitX * speed;
			if (state != State.StuckOnPlayer &&
				Level.Instance.TooCloseFromStartPos(obj.PosLevel, 2))
			{
				// Outside the default distance, and with the cell ahead able to take a solid, the
				// zombie keeps its heading. Otherwise it moves away from the start column, or
				// stands still if it is in that column.
				if (Level.Instance.TooCloseFromStartPos(obj.PosLevel) ||
					!Level.Instance.GetCell(new Point(obj.PosLevel.X + ((obj.VeloSens) ? 1 : -1), obj.PosLevel.Y)).CanReceiveNewSolid)
				{
					inputDir *= Math.Sign(obj.PosLevel.X - Level.Instance.StartCell.RealPosInLevel.X);
				}
				else
				{
					inputDir *= ((obj.VeloSens) ? 1 : -1);
				}
			}
			else if (Level.IsIntro)
			{
				if (!Intro.V2RunAway && obj.PosLevel.X <= 51)
				{
					Intro.V2RunAway = true;
				}

				if (state == State.StuckOnPlayer)
				{
					inputDir *= 0;
					if (!MinerBeingEaten.Alive)
					{
						ChangeState(State.Rest);
					}
				}
				else
				{
					// The state check inside the loop means only the first living miner touched
					// gets eaten.
					foreach (Character c in Intro.IntroMiners)
					{
						if (state != State.StuckOnPlayer && c.Alive)
						{
							if (obj.Outline.Intersects(c.Outline))
							{
								ChangeState(State.StuckOnPlayer);
								inputDir *= 0;
								obj.EatPlayer(false);
								c.KillZombification(false);
								MinerBeingEaten = c;
							}
						}
					}

					if (state != State.StuckOnPlayer)
					{
						inputDir *= -1;
					}
				}
			}
			else
			{
				switch (state)
				{
					case State.Rest:
						inputDir *= 0;
						// Leaving Rest needs more than one second in the state, animation frame 0
						// and a one-in-three roll, all on the same frame.
						if (CurrentStateDuration > 1 && obj.MainAnimFrameIndex == 0 && Utils.OneChanceOutOf(3))
						{
							ChangeState(State.Wander);
							inputDir *= Utils.RandomBool ? 1 : -1;
						}
						break;
					case State.Wander:
						if (IsPlayerInRange)
						{
							ChangeState(State.Attack);
							break;
						}
						inputDir *= ((obj.VeloSens) ? 1 : -1);
						
						// Each frame has a 1 in 100 chance, split evenly between turning around
						// and going to rest.
						if (Utils.OneChanceOutOf(100))
						{
							if (Utils.RandomBool)
							{
								inputDir *= -1;
							}
							else
							{
								ChangeState(State.Rest);
							}
						}
						break;
					case State.Attack:
						if (IsPlayerInRange && !Utils.OneChanceOutOf(500))
						{
							inputDir *= Math.Sign(Statics.mainChar.PosLevel.X - obj.PosLevel.X);
						}
						else
						{
							ChangeState(State.Rest);
						}
						break;
					case State.StuckOnPlayer:
						inputDir *= 0;
						if (!Statics.mainChar.Alive)
						{
							ChangeState(State.Wander);
							inputDir *= Utils.RandomBool ? 1 : -1;
						}
						else
						{
							// Re-applying the stored offset every frame keeps the zombie glued to
							// the moving player.
							obj.PositionChangeTeleport = Statics.mainChar.Position + OffsetStuckOnPlayer;
						}
						break;
					default:
						break;
				}
			}

			obj.HandleInput(inputDir);
		}

		void ChangeState(State newState)
		{
			state = newState;
			stateChangeTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds;
		}

		float CurrentStateDuration
		{
			get
			{
				return (float)(MelradexGame.gameTime.TotalGameTime.TotalSeconds - stateChangeTime);
			}
		}

		bool IsPlayerInRange
		{
			get
			{
				// Distance is measured between level cell coordinates.
				return Statics.mainChar.Alive && Utils.PointDistance(Statics.mainChar.PosLevel, obj.PosLevel) < 20;
			}
		}

		#endregion AI
	
		public Character.Type ZombieType
		{
			get
			{
				return obj.ZombieType;
			}
		}

		public bool IsObjZombieAlive
		{
			get
			{
				return obj.Alive;
			}
		}

		public void KillExplosion()
		{
			// The guard means the blood explosion runs only on a zombie that is still alive.
			if (obj.Alive)
			{
				obj.KillBloodExplosion();
			}
		}
	}
}
