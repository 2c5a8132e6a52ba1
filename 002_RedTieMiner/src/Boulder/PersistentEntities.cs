/*
 * Holds items that outlive a single tool use (dynamite, parachute, rocket, elevator builder and
 * elevator cabin) plus the shared state used to lay and ride elevator shafts. LoadContent creates
 * them, and ResetLevel ends them and clears the builder target and catch flag. DrawAll has two
 * passes selected by drawAboveChar. The pass below the character updates the fuse loop, lays one
 * elevator cell each time the builder's timer ends and lets the other live items draw through
 * their tools. The pass above the character spawns the cabin near the player, draws it and moves
 * it along the shaft.
 */
using System;
using System.Collections.Generic;

using Boulder;

using Maximinus;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
	class PersistentEntities
	{
		/// <summary>
		/// A reusable slot. Start places it and re-arms IgnitedTimer with the item's own duration,
		/// and End marks it dead and stops the timer. toolID indexes Tool.Tools.
		/// </summary>
		public class Item
		{
			public Vector2 Position;
			public bool Alive;
			public Maximinus.Timer IgnitedTimer;

			public readonly int toolID;
			private readonly float timer;

			public Item(Tool.ID toolID, float timer)
			{
				Position = Vector2.Zero;
				Alive = false;
				IgnitedTimer = new Maximinus.Timer(true);
				this.timer = timer;
				this.toolID = (int) toolID;
			}

			public void Start(Vector2 newPos)
			{
				Position = newPos;
				Alive = true;
				IgnitedTimer.Reset(Maximinus.MaximinusGame.gameTime, timer);
			}

			public void End()
			{
				Alive = false;
				IgnitedTimer.Stop();
			}
		}

		/// <summary>
		/// The builder restarts with this duration after every cell it lays, so a shaft grows by
		/// one cell every 0.33 seconds.
		/// </summary>
		private const float ElevatorBuilderTime = 0.33f;

		public static Item TNT;
		public static Item Parachute;
		public static Item ProjectileRPG;
		public static Item ElevatorBuilder;
		public static Item ElevatorCabin;
		public static Cell ElevatorBuilderCell;
		public static Cell ElevatorBuilderPreviousCell;
		public static int ElevatorBuilderCellCounter;
		public static bool ElevatorHasCatchedCharacter;
		public static Maximinus.Timer ElevatorCatchChange;

		/// <summary>
		/// Items handled by the pass below the character; the cabin is not in this list and is
		/// managed by the pass above.
		/// </summary>
		private static List<Item> SingleItemsBelowChar;
		public static Rectangle ElevatorCabinTex;
		public static Vector2 PullForce;

		/// <summary>
		/// Starting at -100 means the 30-frame regrab delay is already over at frame 0 (0 - (-100)
		/// = 100).
		/// </summary>
		public static int DroppedFromElevatorAt = -100;
		public static int TntExplosionFrame = 0;

		public static void LoadContent()
		{
			TNT = new Item(Tool.ID.TNT, Dynamite.AnimationTime);
			Parachute = new Item(Tool.ID.Parachute,0);
			ProjectileRPG = new Item(Tool.ID.RPG, 1);
			ElevatorCabin = new Item(Tool.ID.Elevator, 0.2f);
			ElevatorBuilder = new Item(Tool.ID.Elevator, ElevatorBuilderTime);
			ElevatorBuilderCell = null;

			SingleItemsBelowChar = new List<Item>()
			{
				TNT, Parachute, ProjectileRPG, ElevatorBuilder
			};

			ElevatorCabinTex = Textures.Sheet.SourceRectangle("ElevatorCabin");
			ElevatorHasCatchedCharacter = false;
			ElevatorCatchChange = new Maximinus.Timer();
		}

		public static void ResetLevel()
		{
			foreach (Item item in SingleItemsBelowChar)
			{
				item.End();
			}
			ElevatorBuilderCell = null;
			ElevatorCabin.End();
			ElevatorHasCatchedCharacter = false;
		}

		/// <summary>
		/// Scans the 3x3 block around current, but only the row or column of current and the one
		/// ahead in Elevator.direction; for Up that is rows y-1 and y. The row behind holds the
		/// cell just laid, so the shaft's own previous cell is not counted. Returns false if any
		/// checked cell is already an elevator.
		/// </summary>
		private static bool NoElevatorCloseTo(Cell current)
		{
			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					bool Condition = true;
					switch (Elevator.direction)
					{
						case Elevator.Direction.Up: Condition = y <= 0;
							break;

						case Elevator.Direction.Down: Condition = y >= 0;
							break;

						case Elevator.Direction.Right: Condition = x >= 0;
							break;

						case Elevator.Direction.Left: Condition = x <= 0;
							break;
					}

					if (Condition)
					{
						if (Level.Instance.GetCell(current.RealPosInLevel.X + x, current.RealPosInLevel.Y + y).BaseType == BoulderDataTypes.BaseType.Elevator)
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		public static void DrawAll(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset, bool drawAboveChar)
		{
			if (!drawAboveChar)
			{
				PullForce = Vector2.Zero;
			}
			if (!drawAboveChar)
			{
				AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.Fuse] = TNT.Alive;
		
				foreach (Item item in SingleItemsBelowChar)
				{
					if (item.Alive)
					{
						if (item.toolID == (int)Tool.ID.Elevator)
						{
							if (item.IgnitedTimer.IsFinished(MaximinusGame.gameTime))
							{
								// Each time the builder's timer ends, the target is converted only
								// if the character is alive and the cell is not unbreakable, has
								// no other shaft close by and holds no solid. The new cell is
								// linked both ways to the previous one, the target moves one step
								// in Elevator.direction and the timer restarts. Any failed check
								// ends the build, so a shaft stops at its first obstacle.
								if (ElevatorBuilderCell != null)
								{
									if (Statics.mainChar.Alive &&
										ElevatorBuilderCell.BaseType != BoulderDataTypes.BaseType.Unbreakable &&
										PersistentEntities.NoElevatorCloseTo(ElevatorBuilderCell) &&
										ElevatorBuilderCell.SolidIndex == -1)
									{
										ElevatorBuilderCell.Destroy(true, true);
										ElevatorBuilderCell.BaseType = BoulderDataTypes.BaseType.Elevator;
										ElevatorBuilderCell.ElevatorCellPrevious = ElevatorBuilderPreviousCell;
										if (ElevatorBuilderPreviousCell != null)
										{
											ElevatorBuilderPreviousCell.ElevatorCellNext = ElevatorBuilderCell;
										}
										PersistentEntities.ElevatorBuilderCellCounter++;
										ElevatorBuilderPreviousCell = ElevatorBuilderCell;
										ElevatorBuilderCell = Level.Instance.GetCell(ElevatorBuilderCell.RealPosInLevel.X + (int)Math.Sign(Elevator.Directions[(int)Elevator.direction].X),
											ElevatorBuilderCell.RealPosInLevel.Y + (int)Math.Sign(Elevator.Directions[(int)Elevator.direction].Y));
										item.Start(Vector2.Zero);
									}
									else
									{
										item.End();
									}
								}
								else
								{
									item.End();
								}
							}
						}
						else
						{
							Tool.Tools[item.toolID].DrawPersistentItem();
						}
					}
				}
			}
			else
			{
				if (!ElevatorCabin.Alive)
				{
					if (Statics.mainChar.Alive)
					{
						// The anchor is the elevator cell, within two cells of the character on
						// each axis, whose centre is nearest the character's world position.
						Cell closestFromMain = null;
						float closestDist = -1;
						for (int x = -2; x <= 2; x++)
						{
							for (int y = -2; y <= 2; y++)
							{
								Cell cell = Level.Instance.GetCell(Statics.mainChar.PosLevel.X + x, Statics.mainChar.PosLevel.Y + y);
								if (cell.BaseType == BoulderDataTypes.BaseType.Elevator)
								{
									float distToChar = Vector2.Distance(Statics.mainChar.Position, CameraBoulder.Instance.LevelPosToWorldPos(cell.RealPosInLevel) + Vector2.One * BoulderDataTypes.DataTypes.CellSize / 2);
									if (closestDist == -1 || distToChar < closestDist)
									{
										closestFromMain = cell;
										closestDist = distToChar;
									}
								}
							}
						}

						if (closestFromMain != null)
						{
							// Walks the shaft from the anchor in a random direction. Reaching a
							// cell at least the half-screen count away on either axis (e.g. 11
							// rows when the Y count is 11) starts the cabin there. Otherwise the
							// walk stops at a shaft end, and the other direction is tried. The
							// last cell of the shorter of these walks is kept.
							bool Dir = Maximinus.Utils.RandomBool;

							bool Found = false;
							Cell closest = null;
							int distance = -1;
							for (int i = 0; (!Found && i <= 1); i++)
							{
								int tmpDist = 0;
								Cell prevCell = closestFromMain;
								Cell cell = closestFromMain.ElevatorCell(Dir);
								while (!Found && cell != null)
								{
									Found = Math.Abs(closestFromMain.RealPosInLevel.X - cell.RealPosInLevel.X) > Elevator.indicatorCellsCount.X - 1
										|| Math.Abs(closestFromMain.RealPosInLevel.Y - cell.RealPosInLevel.Y) > Elevator.indicatorCellsCount.Y - 1;

									if (!Found)
									{
										prevCell = cell;
										cell = cell.ElevatorCell(Dir);
									}
									else
									{
										closestFromMain = cell;
									}
									tmpDist++;
								}

								if (!Found)
								{
									if (distance == -1 || tmpDist < distance)
									{
										distance = tmpDist;
										closest = prevCell;
									}
									Dir = !Dir;
								}
							}

							Cell toUse = Found ? closestFromMain : closest;

							// Steps one cell inward from a shaft end, then discards the choice if
							// that cell is still an end. The cabin therefore starts only on a cell
							// with both links set; a one- or two-cell shaft gets no cabin.
							if (toUse.ElevatorCellNext == null)
							{
								toUse = toUse.ElevatorCellPrevious;
							}
							else if (toUse.ElevatorCellPrevious == null)
							{
								toUse = toUse.ElevatorCellNext;
							}

							if (toUse != null)
							{
								if (toUse.ElevatorCellNext == null ||
									toUse.ElevatorCellPrevious == null)
								{
									toUse = null;
								}
							}

							if (toUse != null)
							{
								Vector2 Pos = CameraBoulder.Instance.LevelPosToWorldPos(toUse.RealPosInLevel) + Vector2.One * BoulderDataTypes.DataTypes.CellSize / 2;
								ElevatorCabin.Start(Pos);
							}
						}

					}
				}
				else
				{
					if (!Statics.mainChar.Alive)
					{
						ElevatorCabin.End();
					}
					else
					{
						if (ElevatorCatchChange.Started)
						{
							if (ElevatorCatchChange.IsFinished(MaximinusGame.gameTime))
							{
								ElevatorCatchChange.Stop();
							}
						}

						// The cabin pulses red while the 0.66-second catch timer runs. Its alpha
						// is the ratio of the 0.2-second cabin timer, so it fades in after Start.
						Color ColorTmp = ElevatorCatchChange.Started ?
							Maximinus.Utils.LerpColor(Color.White, Color.Red, Maximinus.Utils.PulsingRatio(ElevatorCatchChange, 3))
							: Color.White;

						Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, CameraBoulder.Instance.WorldToScreenPos(ElevatorCabin.Position),
							ElevatorCabinTex, ColorTmp * (float)ElevatorCabin.IgnitedTimer.ElapsedRatio(MaximinusGame.gameTime), 0, new Vector2(ElevatorCabinTex.Width / 2, ElevatorCabinTex.Height / 2), 1f, SpriteEffects.None, 0);

						// The cabin is removed when no elevator cell is left within two cells of
						// the character on each axis.
						bool StillInElevator = false;
						for (int x = -2; (!StillInElevator && x <= 2); x++)
						{
							for (int y = -2; (!StillInElevator && y <= 2); y++)
							{
								Cell cell = Level.Instance.GetCell(Statics.mainChar.PosLevel.X + x, Statics.mainChar.PosLevel.Y + y);
								if (cell.BaseType == BoulderDataTypes.BaseType.Elevator)
								{
									StillInElevator = true;
								}
							}
						}

						if (!StillInElevator)
						{
							ElevatorCabin.End();
						}
						else
						{
							Cell cellOfCarriage = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(ElevatorCabin.Position));
							if (cellOfCarriage != null)
							{
								if (cellOfCarriage.BaseType == BoulderDataTypes.BaseType.Elevator)
								{
									// The shaft axis is read from the cabin cell's neighbour, the
									// next cell or the previous one at the tail; an equal X means
									// a vertical shaft.
									Cell next = cellOfCarriage.ElevatorCellNext != null ? cellOfCarriage.ElevatorCellNext : cellOfCarriage.ElevatorCellPrevious;

									if (next != null)
									{
										bool sameX = cellOfCarriage.RealPosInLevel.X == next.RealPosInLevel.X;
										bool higherTargetY = sameX ? Statics.mainChar.Position.Y > ElevatorCabin.Position.Y : Statics.mainChar.Position.X > ElevatorCabin.Position.X;

										Vector2 distVector = Statics.mainChar.Position - ElevatorCabin.Position;

										Vector2 backupCabin = ElevatorCabin.Position;

										if (!ElevatorHasCatchedCharacter)
										{
											// Before catching, the cabin grabs the character when
											// it is within 3/8 of a cell and more than 30 frames
											// have passed since DroppedFromElevatorAt. Meanwhile
											// it glides toward the character along the shaft at 5
											// units scaled by clampRatio of the axis distance over
											// 50.
											if (MaximinusGame.CurrentFrame - DroppedFromElevatorAt > 30 &&
												distVector.Length() < BoulderDataTypes.DataTypes.CellSize / 4 * 1.5f)
											{
												AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
												ElevatorHasCatchedCharacter = true;
												ElevatorCatchChange.Reset(MaximinusGame.gameTime, 0.66f);
											}

											ElevatorCabin.Position += (sameX ? Vector2.UnitY : Vector2.UnitX) * (higherTargetY ? 1 : -1) * 5f *
												Maximinus.Utils.clampRatio((sameX ? Math.Abs(distVector.Y) : Math.Abs(distVector.X)) / 50f);
										}
										else
										{
											// When carrying, the character's wanted direction
											// drives the cabin 10 units per call along the shaft
											// axis, with Y negated.
											ElevatorCabin.Position += (sameX ? -Vector2.UnitY * Statics.mainChar.WantedDirection.Y : Vector2.UnitX * Statics.mainChar.WantedDirection.X) * 10f;
										}

										Cell cellOfCarriage2 = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(ElevatorCabin.Position));
										// The move is undone if gameplay is not updating,
										// direction is inhibited, or the new position is off the
										// shaft or on an end cell, so the cabin stays between the
										// two shaft ends.
										if (!Statics.UpdateGameplay || Tool.Current.InhibitDirection || cellOfCarriage2.BaseType != BoulderDataTypes.BaseType.Elevator ||
											cellOfCarriage2.ElevatorCellNext == null || cellOfCarriage2.ElevatorCellPrevious == null)
										{
											ElevatorCabin.Position = backupCabin;
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
