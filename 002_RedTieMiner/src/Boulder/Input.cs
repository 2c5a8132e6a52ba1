/*
 * Routes controller input to whichever part of the game currently owns it. Button presses and
 * releases arrive through the callback handed to the base InputV3, and stick directions are read
 * on every Update. Both paths check the map, the shop, the menus, the intro level and then the
 * playing level, in that order, so only the first active owner receives the input. During the
 * intro, Update ignores the sticks and instead feeds the main character a scripted series of
 * directions and A presses, chosen by the Intro progress flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Maximinus;

namespace Boulder
{
	public class Input : InputV3
	{
		/// <summary>
		/// Last frame's combined direction, kept so the shop receives both the previous and the
		/// current value.
		/// </summary>
		private Vector2 previousDirection = Vector2.Zero;
		public Vector2 CurrentDirectionAllSticks = Vector2.Zero;

		public Input() :
			base(new EndFindPadDelegate(endFindPadCB), new ButtonActionDelegate(ButtonActionCB))
		{
		}

		private static void endFindPadCB(GameTime gameTime)
		{
			AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
		}

		private static void ButtonActionCB(GameTime gameTime, Buttons b, Utils.Input.PressOrRelease pressOrRelease)
		{
			switch(b)
			{
				// Back and Y are checked before the ownership chain below, so they act whatever
				// screen is active, and the same button then also goes on to the current owner.
				case Buttons.Back:
					{
						if(pressOrRelease == Utils.Input.PressOrRelease.Release && Statics.UpdateGameplay)
						{
							AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
							Menus.ConfirmQuit.Enable();
						}
						break;
					}

				case Buttons.Y:
					{
						if(Trial.IsTrial && pressOrRelease == Utils.Input.PressOrRelease.Press && Menus.PurchaseButtonMainMenu.Shown)
						{
							Utils.ShowMarketPlace_DontRaiseException(Statics.input.PlayerIndex);
						}
						break;
					}
			}

			// The map receives only shoulder presses but every release.
			if(Map.Instance.Shown)
			{
				if(pressOrRelease == Utils.Input.PressOrRelease.Press)
				{
					if(b == Buttons.LeftShoulder || b == Buttons.RightShoulder)
					{
						Map.Instance.HandleInput(b);
					}
				}

				if(pressOrRelease == Utils.Input.PressOrRelease.Release)
				{
					Map.Instance.HandleInput(b);
				}


			}
			else
				if(Shop.Instance.Shown)
				{
					if(pressOrRelease == Utils.Input.PressOrRelease.Release)
					{
						Shop.Instance.HandleInput(b);
					}
				}
				else
					if(Menus.AcceptInput(out Menus m))
					{
						if(pressOrRelease == Utils.Input.PressOrRelease.Release)
						{
							Menus.HandleInput(m, b);
						}
					}
					else
						if(Level.IsIntro && Level.Instance.Loaded)
						{
							if(b == Buttons.B && pressOrRelease == Utils.Input.PressOrRelease.Release)
							{
								Menus.DeferredLoadAndStartLevel(0, Menus.MainMenu);
							}
						}
						else
							if(Level.Instance != null && Level.Instance.Loaded)
							{
								switch(pressOrRelease)
								{
									case Utils.Input.PressOrRelease.Press:
										{
											switch(b)
											{
												// A and X presses go straight to the character and
												// return at once.
												case Buttons.A:
												case Buttons.X:
													{
														Statics.mainChar.HandleInput(b);
														return;
													}
												// B sets a held flag on press, and the release case
												// clears it, so the character sees B as held between
												// the two events.
												case Buttons.B:
													{
														Statics.mainChar.WantedActivateBis = true;
														break;
													}

												// The tool list is shown while the right shoulder is
												// held and hidden on release; it opens only if the
												// character is alive and ExitLocator allows
												// gameplay.
												case Buttons.RightShoulder:
													{
														if(!GUI.ToolList.Instance.Shown && Statics.mainChar.Alive && ExitLocator.UpdateGameplay)
														{
															GUI.ToolList.Instance.Shown = true;
														}
														break;
													}
											}
											break;
										}
									case Utils.Input.PressOrRelease.Release:
										{
											switch(b)
											{
												case Buttons.Start:
													{
														if(Statics.mainChar.Alive && Statics.UpdateGameplay)
															Menus.Pause.Enable();
														break;
													}
												case Buttons.B:
													{
														Statics.mainChar.WantedActivateBis = false;
														break;
													}
												// A left shoulder release in a level is forwarded to
												// the map even though the map is not shown.
												case Buttons.LeftShoulder:
													{
														Map.Instance.HandleInput(b);
														break;
													}

												case Buttons.RightShoulder:
													{
														GUI.ToolList.Instance.Shown = false;
														break;
													}
											}

											break;
										}
								}
							}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// The combined stick direction is read once per frame and reused for whichever owner
			// is chosen below.
			CurrentDirectionAllSticks = InputV3.DirectionAllSticksCombined;

			if(Map.Instance.Shown)
			{
				Map.Instance.HandleInput(CurrentDirectionAllSticks, InputV3.Triggers);
			}
			else
				if(Shop.Instance.Shown)
				{
					Shop.Instance.HandleInput(previousDirection, CurrentDirectionAllSticks);
				}
				else
					if(GUI.ToolList.Instance.Shown)
					{
						GUI.ToolList.Instance.HandleInput(CurrentDirectionAllSticks);
					}
					else
						if(Menus.AcceptInput(out Menus m))
						{
							Menus.HandleInput(m, DirectionAllSticksCombined);
						}
						else
							if(Level.IsIntro && Level.Instance.Loaded)
							{
								// Each intro stage pushes a fixed direction, for example (-0.5, 0)
								// while the phone rings; the stages are tested in order, so the
								// first matching pair of flags wins.
								if(Intro.PhoneRinging)
									Statics.mainChar.HandleInput(Vector2.UnitX * -0.5f);
								else
									if(Intro.phoneDialogFinished && !Intro.elevator1Reached)
									{
										Statics.mainChar.HandleInput(-Vector2.UnitX);
									}
									else
										if(Intro.cabin1CloseEnough && !Intro.cabin1HoppedInto)
										{
											Statics.mainChar.HandleInput(Vector2.UnitX * -0.5f);
										}
										else
											if(Intro.cabin1HoppedInto && !Intro.cabin1Finished)
											{
												// Mostly upward, with a small rightward part of
												// 0.01.
												Statics.mainChar.HandleInput(-Vector2.UnitY + Vector2.UnitX * 0.01f);
											}
											else
												if(Intro.cabin1Finished && !Intro.cabin1HoppedOutOf)
												{
													// An A press is sent on every frame that an elevator
													// holds the character at this stage.
													if(PersistentEntities.ElevatorHasCatchedCharacter)
														Statics.mainChar.HandleInput(Buttons.A);
													if(!Intro.waitForCabin2)
														Statics.mainChar.HandleInput(Vector2.UnitX);
												}
												else
													if(Intro.cabin1HoppedOutOf && !Intro.cabin2Finished)
													{
														if(!Intro.waitForCabin2)
															Statics.mainChar.HandleInput(Vector2.UnitX * (PersistentEntities.ElevatorHasCatchedCharacter ? 0.55f : 1));
													}
													else
														if(Intro.cabin2Finished && !Intro.moveToPlatform1Finished)
														{
															if(PersistentEntities.ElevatorHasCatchedCharacter)
																Statics.mainChar.HandleInput(Buttons.A);
															else
																Statics.mainChar.HandleInput(Vector2.UnitX * 0.4f);
														}
							}
			else
				Statics.mainChar.HandleInput(CurrentDirectionAllSticks);

			// Stored after all routing, so next frame's shop call gets this frame's value as the
			// previous direction.
			previousDirection = CurrentDirectionAllSticks;
		}
	}
}
