using System; 
using System.Collections.Generic; 
using BoulderDataTypes; 
using Maximinus; 
using MaximinusDataTypes; 
using Microsoft.Xna.Framework; 
#if WINDOWS || XBOX 
using Microsoft.Xna.Framework.Input; 
#endif 

namespace Boulder
{
	public class Intro
	{
		public class Updater : ObjDrawUpdate
		{
			public Updater() : base(true, false)
			{
			}

			public override void Update(GameTime gameTime)
			{
				if (Level.Instance == null || !Level.Instance.Loaded || !Level.IsIntro)
				{
					return;
				}

				if (!Intro.wait1Finished && gameTime.TotalGameTime.TotalSeconds - Intro.startTime > 2)
				{
					Intro.wait1Finished = true;
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Phone);
				}
			

				// if phone ringing and char close -> phone answering
				if (Intro.PhoneRinging && Vector2.Distance(Statics.mainChar.Position, SpecialItem.PhoneAnim.WorldPosCenter) < 60)
				{
					Intro.phoneAnswered = true;
					Intro.PhoneDialogStatus = 0;
					Intro.PhoneDialogStartTime = Maximinus.MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
					Intro.PhoneDialogChange.Shown = true;
				}
			

				if (Intro.phoneAnswered && Intro.PhoneDialogStatus < Intro.PhoneDialogCount)
				{
					if (Intro.PhoneDialogChange.Shown)
					{
						if (Maximinus.MaximinusGame.gameTime.TotalGameTime.TotalSeconds - Intro.PhoneDialogStartTime > 1.3)
						{
							Intro.PhoneDialogChange.Shown = false;
						}
					}
				

					if (!Intro.PhoneDialogChange.Shown && Intro.PhoneDialogChange.Transition == 0)
					{
						Intro.PhoneDialogStatus += 1;
						if (Intro.PhoneDialogStatus < Intro.PhoneDialogCount)
						{
							Intro.PhoneDialogChange.Shown = true;
							Intro.PhoneDialogStartTime = Maximinus.MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
						}

						else
						{
							Intro.phoneDialogFinished = true;
						}
					}
				}
			

				if (Intro.phoneDialogFinished && !Intro.elevator1Reached && Vector2.Distance(Statics.mainChar.Position, new Vector2(17.5f, 25.5f) * DataTypes.CellSize) < 80)
				{
					Intro.elevator1Reached = true;
				}
			

				if (Intro.elevator1Reached && !Intro.cabin1CloseEnough)
				{
					Intro.cabin1CloseEnough = PersistentEntities.ElevatorCabin.Alive && Vector2.Distance(Statics.mainChar.Position, PersistentEntities.ElevatorCabin.Position) < DataTypes.CellSize * 2.5f;
				}
			

				if (Intro.cabin1CloseEnough && !Intro.cabin1HoppedInto)
				{
					Intro.cabin1HoppedInto = PersistentEntities.ElevatorHasCatchedCharacter;
				}
			

				if (Intro.cabin1HoppedInto && !Intro.cabin1Finished)
				{
					Intro.cabin1Finished = Statics.mainChar.Position.Y > 3784;
				}
			

				if (Intro.cabin1Finished && !Intro.cabin1HoppedOutOf)
				{
					Intro.cabin1HoppedOutOf = !PersistentEntities.ElevatorHasCatchedCharacter;
				}
			

				if (Intro.cabin1HoppedOutOf && !Intro.cabin2Finished)
				{
					Intro.waitForCabin2 = Statics.mainChar.PosLevel.X > 30 && Math.Abs(Statics.mainChar.Position.X - PersistentEntities.ElevatorCabin.Position.X) > DataTypes.CellSize * 2.5;
					if (Statics.mainChar.PosLevel.X >= 98 + Intro.OffsetFinalPlatformX)
					{
						Intro.cabin2Finished = true;
					}
				}
			

				if (Intro.cabin2Finished && !Intro.moveToPlatform1Finished)
				{
					Intro.moveToPlatform1Finished = Statics.mainChar.PosLevel.X > 99 + Intro.OffsetFinalPlatformX;
				}
			

				if (Intro.moveToPlatform1Finished && Statics.mainChar.HasFeetOnTheGround && Intro.waitAtPlatform1StartTime == -1)
				{
					Intro.waitAtPlatform1StartTime = Maximinus.MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
				}
			

				if (Intro.waitAtPlatform1StartTime != -1 && !Intro.waitAtPlatform1Finished && Timer.Ratio(Maximinus.MaximinusGame.gameTime, Intro.waitAtPlatform1StartTime, 2) >= 1)
				{
					Intro.waitAtPlatform1Finished = true;
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.TNTExplosion);
					for (int i = 115; i < 140; i++)
					{
						for (int j = 91; j < 96; j++)
						{
							Level.Instance.GetCell(i, j).BaseType = BaseType.None;
						}
					}
				

					Intro.explosionStartTime = gameTime.TotalGameTime.TotalSeconds;
				}
			

				if (Intro.waitAtPlatform1Finished && !Intro.fallPart1Started)
				{
					// to show the falling, need to change feet off the ground
					Statics.mainChar.PositionChangeTeleport = Statics.mainChar.Position - Vector2.UnitX * 0.21f;
					Intro.fallPart1Started = !Statics.mainChar.HasFeetOnTheGround;
					if (Statics.UpdateGameplay)
					{
						Statics.mainChar.HelmetOffset += Vector2.Normalize(new Vector2(-1, 0.2f)) * 8;
					}
				}
			

				if (Intro.fallPart1Started && !Intro.fallFinished)
				{
					if (Statics.mainChar.PosLevel.Y < 108)
					{
						Statics.mainChar.SetImpulse(Vector2.UnitX * -1.5f);
					}
				

					if (Statics.UpdateGameplay)
					{
						Statics.mainChar.DebugRotation -= 0.1f;
					}
				

					Intro.fallFinished = Statics.mainChar.PosLevel.Y >= 185;
					if (Intro.fallFinished)
					{
						Intro.pickaxeStartTime = gameTime.TotalGameTime.TotalSeconds;
					}
				}
			

				if (Intro.AllFinished && Maximinus.Timer.Ratio(gameTime, Intro.pickaxeStartTime, 5) >= 1)
				{
					Menus.DeferredLoadAndStartLevel(0, Menus.EndLevel);
				}
			}
		}

		public static bool wait1Finished;
		public static bool phoneAnswered;
		public static bool phoneDialogFinished;
		public static bool elevator1Reached;
		public static bool cabin1CloseEnough;
		public static bool cabin1HoppedInto;
		public static bool cabin1Finished;
		public static bool cabin1HoppedOutOf;
		public static bool waitForCabin2;
		public static bool cabin2Finished;
		public static bool moveToPlatform1Finished;
		public static bool waitAtPlatform1Finished;
		public static bool fallPart1Started;
		public static bool fallFinished;
		public static bool AllFinished;
		public static int daysRandom;
		public static double startTime;
		public static double waitAtPlatform1StartTime;
		public static double explosionStartTime;
		public static double pickaxeStartTime;
		public static readonly List<string> PhoneDialogs = new List<string>() { "! ? ...", "  WTF ?", " I.G.I. !" };
		public static readonly int PhoneDialogCount = 3;
		public static readonly int OffsetFinalPlatformX = (40 / 4);
		public static int PhoneDialogStatus;
		public static ObjDrawUpdateWithTransition PhoneDialogChange = new ObjDrawUpdateWithTransition(0.1f, false, true, false);
		private static double PhoneDialogStartTime;
		public static Rectangle WarningAccidents;
		public static Rectangle WarningWorldRectangle;
		public static List<Character> IntroMiners;
		public static readonly List<Point> MinerPositions = new List<Point>()
		{
			new Point(34, 98), new Point(35, 98), new Point(36, 98), new Point(37, 98),
			new Point(39, 98), new Point(40, 98), new Point(41, 98), new Point(42, 98),
			new Point(47, 98), new Point(48, 98), new Point(49, 98), new Point(50, 98),
			new Point(51, 98), new Point(52, 98), new Point(53, 98), new Point(54, 98),
			new Point(61, 98), new Point(62, 98), new Point(63, 98),
			new Point(66, 98), new Point(67, 98), new Point(68, 98), new Point(69, 98),
			new Point(70, 98), new Point(71, 98), new Point(72, 98), new Point(73, 98),
			new Point(74, 98), new Point(75, 98), new Point(76, 98), new Point(77, 98),
			new Point(82, 98), new Point(83, 98), new Point(84, 98), new Point(85, 98),
			new Point(86, 98),
			new Point(114, 109), new Point(115, 109), new Point(116, 109),
			new Point(117, 108), new Point(118, 107), new Point(119, 106),
			new Point(120, 105), new Point(121, 104), new Point(122, 103),
			new Point(123, 102), new Point(124, 101), new Point(125, 100),
			new Point(126, 99), new Point(127, 98)
		};

		public static void LoadContent()
		{
			Intro.IntroMiners = new List<Character>(Intro.MinerPositions.Count);
			foreach (Point pos in Intro.MinerPositions)
			{
				Intro.IntroMiners.Add(Character.NewIntroMiner(pos));
			}
		

			Intro.WarningAccidents = Textures.Sheet.SourceRectangle("WarningAccidents");
			Intro.WarningWorldRectangle = new Rectangle(DataTypes.CellSize * 39, DataTypes.CellSize * 93, Intro.WarningAccidents.Width, Intro.WarningAccidents.Height);
		}

		public static void Reset()
		{
			Intro.startTime = Maximinus.MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
			Intro.waitAtPlatform1StartTime = -1;
			Intro.wait1Finished = false;
			Intro.phoneAnswered = false;
			Intro.phoneDialogFinished = false;
			Intro.elevator1Reached = false;
			Intro.cabin1CloseEnough = false;
			Intro.cabin1HoppedInto = false;
			Intro.cabin1Finished = false;
			Intro.cabin1HoppedOutOf = false;
			Intro.waitForCabin2 = false;
			Intro.cabin2Finished = false;
			Intro.moveToPlatform1Finished = false;
			Intro.waitAtPlatform1Finished = false;
			Intro.explosionStartTime = -1;
			Intro.fallPart1Started = false;
			Intro.fallFinished = false;
			Intro.AllFinished = false;
			Intro.pickaxeStartTime = -1;
			Intro.PhoneDialogStatus = -1;
			Intro.PhoneDialogStartTime = -10;
			Intro.PhoneDialogChange.ForceResetWithoutTransition(false);
			Intro.daysRandom = Math.Max(2, Maximinus.Utils.Random.Next(10));
		}

		public static bool PhoneRinging
		{ 
 			get
 			{
				return Intro.wait1Finished && !Intro.phoneAnswered;
			}
		}


	}

	public class CameraBoulder : ObjDrawUpdate
	{
		public static CameraBoulder Instance = null;
		private Vector2 focus;
		public static readonly Point TileInvalid = new Point(-1, -1);
		public bool SkipNextTransition;
		public Point limitTL;
		public Point limitTR;
		public Point limitBL;
		public Point limitBR;
		private Rectangle frustrumRectangle;


		public Vector2 Focus
		{
 			get
 			{
				return focus;
			}
		}


		public Rectangle FrustrumRectangle
		{
 			get
 			{
				return frustrumRectangle;
			}
		}


		public CameraBoulder() : base(true, false)
		{
			if (Instance != null)
			{
				throw new Exception("only one instance supported");
			}

			Instance = this;
		}

		public override void Draw(GameTime gameTime)
		{
		}

		public override void Update(GameTime gameTime)
		{
			Vector2 target = (Statics.mainChar.Position + Statics.mainChar.CheatOffsetPosition);
			if ((target == this.focus))
			{
				return;
			}


			if (Level.IsIntro && this.focus.Y > 182.5f * DataTypes.CellSize) {
				target = new Vector2(this.focus.X, MathHelper.Lerp(this.focus.Y, 183 * DataTypes.CellSize, 0.5f));
			}

			if (SkipNextTransition)
			{
				SkipNextTransition = false;
				this.focus = target;
			}
		

			this.focus = Utils.LerpVector2(this.focus, target, 0.1f);

			int shakeFrameOffset = MaximinusGame.CurrentFrame - PersistentEntities.TntExplosionFrame;
			if (Level.IsIntro && Intro.waitAtPlatform1Finished && !Intro.fallPart1Started
			|| (shakeFrameOffset >= 0 && shakeFrameOffset < 20))
			{
				this.focus += MyMath.VectorNormFromAngleRad(Utils.RandomRatio * MathHelper.TwoPi) * 3;
			}


			int halfScreenX = MaximinusGame.Draw2D.ScreenSizePoint.X / 2;
			int halfScreenY = MaximinusGame.Draw2D.ScreenSizePoint.Y / 2;
			limitTL = Utils.Vec2ToPoint(this.focus);
			limitTL.X -= halfScreenX;
			limitTL.Y -= halfScreenY;

			limitTR = Utils.Vec2ToPoint(this.focus);
			limitTR.X += halfScreenX;
			limitTR.Y -= halfScreenY;

			limitBL = Utils.Vec2ToPoint(this.focus);
			limitBL.X -= halfScreenX;
			limitBL.Y += halfScreenY;

			limitBR = Utils.Vec2ToPoint(this.focus);
			limitBR.X += halfScreenX;
			limitBR.Y += halfScreenY;

			this.frustrumRectangle = new Rectangle(limitTL.X, limitTL.Y, MaximinusGame.Draw2D.ScreenSizePoint.X, MaximinusGame.Draw2D.ScreenSizePoint.Y);
			ParticleSystem2D.UpdateOffset_Center(this.Focus);
		}

		public Vector2 WorldToScreenPos(Point worldPos)
		{
			return WorldToScreenPos(new Vector2(worldPos.X, worldPos.Y));
		}


		public Vector2 WorldToScreenPos(Vector2 worldPos)
		{
			return worldPos - this.focus + MaximinusGame.Draw2D.ScreenSize / 2;
		}

		public Vector2 ScreenPosToWorldPos(Vector2 screenPos)
		{
			return screenPos + this.focus - MaximinusGame.Draw2D.ScreenSize / 2;
		}

		public Point WorldPosToLevelPos(Vector2 worldPos)
		{
			return WorldPosToLevelPos(new Point((int)worldPos.X, (int)worldPos.Y));
		}


		public Point WorldPosToLevelPos(Point worldPos)
		{
			Point pos = new Point(worldPos.X / DataTypes.CellSize, worldPos.Y / DataTypes.CellSize);
			if (worldPos.Y < 0)
			{
				pos.Y -= 1;
			}
		

			if (worldPos.X < 0)
			{
				pos.X -= 1;
			}
		

			return pos;
		}

		public Vector2 LevelPosToWorldPos(Point levelPos)
		{
			return new Vector2(levelPos.X * DataTypes.CellSize, levelPos.Y * DataTypes.CellSize);
		}

		public Vector2 LevelPosToScreenPos(Point levelPos)
		{
			return WorldToScreenPos(LevelPosToWorldPos(levelPos));
		}
	}

	public class Textures
	{
		public class Sprites
		{
			public static TextureLayered LegsRun;
			public static TextureLayered LegsIdle;
			public static TextureLayered LegsSwim;
			public static TextureLayered MainRun;
			public static TextureLayered MainJump;
			public static TextureLayered MainIdle;
			public static TextureLayered MainActivatePickAxle;
			public static TextureLayered MainCrush;
			public static TextureLayered MainDrowning;
			public static TextureLayered MainDrowned;
			public static TextureLayered MainBurnt;
			public static TextureLayered IntroMinerActivatePickAxle;
			public static TextureLayered IntroMinerIdle;
			public static TextureLayered IntroMinerCrush;
			public static TextureLayered BloodSide;
			public static TextureLayered BloodSplash;
			public static TextureLayered WaterSplash;
			public static TextureLayered Tie;
		}


		public static SpriteSheet Sheet;
		public static SpriteSheet Sheet2;

			
	}
}
