/*
 * Simulates and draws the player's miner, along with the intro miners that the main character
 * drives during the intro level. HandleInput only records wishes (jump, swing, direction) and adds
 * steering speed. Update consumes those wishes on the next call: it applies gravity, pull forces
 * and jumps, resolves collisions against level cells, then moves the position. After moving, it
 * checks crushing, liquids and fatal falls, and finally steps the leg and body animation state
 * machines and mines the selected cell. LoadContent must run before Reset, which plays its
 * animations. The constructor leaves the character dead until Reset places it at the level start
 * and sets Alive.
 */
namespace Boulder
{
	using System;
	
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	
	using MaximinusDataTypes;
	using BoulderDataTypes;
	
	/// <summary>
	/// Holds position, velocity and collision state in world pixels, and converts to level cells
	/// through CameraBoulder whenever the position changes.
	/// </summary>
	public class Character
	{
		#region Variables graphiques et graphiques-related 
		#region Animations
		
		/// <summary>
		/// Shared by the pickaxe, jump and burnt animations and by the intro mining animation.
		/// </summary>
		const float animMineTime  = 0.032f;
		const float animCrushTime = 0.033366702f;
		
		/// <summary>
		/// Set only by NewIntroMiner. It switches to the intro animations, adds random pickaxe
		/// swings in Update, and suppresses the tie, some sounds and the current-tool drawing.
		/// </summary>
		private bool IsIntroMiner;
		/// <summary>
		/// Once set, it forces an intro miner's selection onto the vertical branch (row Y+1) for
		/// every later update until ResetIntroMiner clears it.
		/// </summary>
		private bool introMinerMineDown = false;
		/// <summary>
		/// Level cell that ResetIntroMiner converts back to a world position.
		/// </summary>
		private Point introResetPos;
		
		private enum LegState
		{
			Run,
			Idle,
			Swim
		}
		public enum MainState
		{
			Run,
			Idle,
			Jump,
			ActivatePickAxle,
			Crushed,
			Fallen,
			Drowning,
			Drowned,
			Burnt	
		}
		/// <summary>
		/// The legs and the upper body run separate state machines so that, for example, the
		/// pickaxe swing can play while the legs run.
		/// </summary>
		LegState  legState;
		MainState mainState;
		
		Maximinus.Animation2DPlayer legAnimPlayer;
		Maximinus.Animation2DPlayer mainAnimPlayer;
		Maximinus.Animation2DPlayer bloodAnimPlayer;
		Maximinus.Animation2DPlayer splashAnimPlayer;
		/// <summary>
		/// Kept in world coordinates when the splash starts, so the splash stays where the
		/// character entered or left the water.
		/// </summary>
		Vector2 splashPos;
		
		/// <summary>
		/// Shown when the character starts swimming. Hidden once oxygen has refilled to 1 or while
		/// the character is dead.
		/// </summary>
		public Maximinus.ObjDrawUpdateWithTransition swimTransition;
		
		#endregion
		
		Texture2D sprite;
		/// <summary>
		/// Half the sprite size. Reset adds it to the start cell's world position.
		/// </summary>
		readonly Vector2 origin;
		readonly Vector2 animatedPartPos;
		
		/// <summary>
		/// Frame number of the last Kill. HandleInput(Buttons) waits more than 120 frames after it
		/// before allowing a restart.
		/// </summary>
		int deathTime;
		
		/// <summary>
		/// Extra draw offset for the intro helmet. The helmet is also rotated by 0.1 radian per
		/// pixel of this offset's length.
		/// </summary>
		public Vector2 HelmetOffset = Vector2.Zero;
		static Rectangle helmet;
		
		// DebugData
		public float DebugRotation = 0.0f;
		
		#endregion
		public Vector2 Position
		{
			get{ return this.position; }
		}
		/// <summary>
		/// Write-only teleport. It clears velocity and refreshes the level cell and collision
		/// corners, so the next Update starts from rest at the new spot.
		/// </summary>
		public Vector2 PositionChangeTeleport
		{
			set{ this.position = value; this.velocity = Vector2.Zero; UpdateOnPositionChanged(); }
		}
		public Point PosLevel
		{
			get{ return this.posInLevel; }
		}
		
		public bool VeloSens
		{
			get{ return this.veloSens; }
		}
		float wantedSteer{ get{ return this.wantedDirection.X; } } // Horizontal
		public Vector2 WantedDirection
		{
			get{ return this.wantedDirection; }
		}
		static Maximinus.Animation2D legRun;
		static Maximinus.Animation2D legIdle;
		static Maximinus.Animation2D legSwim;
		
		static Maximinus.Animation2D mainRun;
		static Maximinus.Animation2D mainJump;
		static Maximinus.Animation2D mainIdle;
		static Maximinus.Animation2D mainActivatePickAxle;
		static Maximinus.Animation2D mainCrush;
		static Maximinus.Animation2D mainDrowning;
		static Maximinus.Animation2D mainDrowned;
		static Maximinus.Animation2D mainBurnt;
		
		static Maximinus.Animation2D bloodSide;
		static Maximinus.Animation2D bloodSplash;
		
		static Maximinus.Animation2D waterSplash;
		
		Maximinus.Animation2D introAnimIdle;
		Maximinus.Animation2D introAnimMining;
		Maximinus.Animation2D introAnimCrush;
		
		Maximinus.Drawing2D Draw2D{ get{ return Maximinus.MaximinusGame.Draw2D; } }
		
		/// <summary>
		/// Being held by the elevator counts as standing, so jumps are allowed from the cabin.
		/// </summary>
		public bool HasFeetOnTheGround{ get{ return hasFeetOnTheGround || PersistentEntities.ElevatorHasCatchedCharacter; }}
		
		public float VelocityY{ get{ return velocity.Y; } }
		
		public bool WantedActivateBis
		{
			get{ return this.wantedActivateBis; }
			// Only value changes while alive reach the tool as Press or Release. Nothing is
			// forwarded while gameplay is paused but the exit locator runs, or while the tool
			// inhibits this action.
			set
			{
				if(!Statics.UpdateGameplay && ExitLocator.UpdateGameplay)
					return;
				
				if(Tool.Current.InhibitActivateBis)
					return;
				
				if(value != this.wantedActivateBis && this.Alive)
					Tool.Current.Activate(value == true ? Maximinus.Utils.Input.PressOrRelease.Press : Maximinus.Utils.Input.PressOrRelease.Release);
				
				this.wantedActivateBis = value;
			}
		}
		
		/// <summary>
		/// Builds a character with its own intro animation instances. Position and Alive come later
		/// from ResetIntroMiner, which calls Reset.
		/// </summary>
		static public Character NewIntroMiner(Point resetPos)
		{
			Character introChar = new Character(false);
			
			introChar.IsIntroMiner = true;
			introChar.introResetPos = resetPos;
			
			introChar.introAnimMining = new Maximinus.Animation2D(Textures.Sprites.IntroMinerActivatePickAxle.Layers, animMineTime, false);
			introChar.introAnimIdle   = new Maximinus.Animation2D(Textures.Sprites.IntroMinerIdle.Layers, 1.0f, true);
			introChar.introAnimCrush  = new Maximinus.Animation2D(Textures.Sprites.IntroMinerCrush.Layers, animCrushTime, false);
			
			return introChar;
		}
		/// <summary>
		/// Reset puts the character at the level start first; this then moves it half a cell left
		/// of its own reset cell. UpdateOnPositionChanged must follow so posInLevel and the corners
		/// match the new spot.
		/// </summary>
		public void ResetIntroMiner()
		{
			Reset();
			this.position = CameraBoulder.Instance.LevelPosToWorldPos(introResetPos) - Vector2.UnitX * DataTypes.CellSize / 2.0f;
			UpdateOnPositionChanged();
			this.introMinerMineDown = false;
		}
		/// <summary>
		/// Creates the shared animations and the helmet source rectangle. It must run before Reset
		/// or any Update that plays them.
		/// </summary>
		static public void LoadContent()
		{
			legRun    = new Maximinus.Animation2D(Textures.Sprites.LegsRun.Layers,       0.099f, true);
			legIdle   = new Maximinus.Animation2D(Textures.Sprites.LegsIdle.Layers,      200.0f,  true);
			legSwim   = new Maximinus.Animation2D(Textures.Sprites.LegsSwim.Layers,        0.08f,  false);
			
			mainRun        = new Maximinus.Animation2D(Textures.Sprites.MainRun.Layers,          0.3f,  true);
			mainJump        = new Maximinus.Animation2D(Textures.Sprites.MainJump.Layers,          animMineTime,  false);
			mainIdle        = new Maximinus.Animation2D(Textures.Sprites.MainIdle.Layers,          0.083f,  true);
			mainActivatePickAxle        = new Maximinus.Animation2D(Textures.Sprites.MainActivatePickAxle.Layers,          animMineTime,  false);
			mainCrush       = new Maximinus.Animation2D(Textures.Sprites.MainCrush.Layers,         animCrushTime,  false);
			mainDrowning    = new Maximinus.Animation2D(Textures.Sprites.MainDrowning.Layers,      0.128f,  true);
			mainDrowned     = new Maximinus.Animation2D(Textures.Sprites.MainDrowned.Layers,       0.080000006f,  false);
			mainBurnt       = new Maximinus.Animation2D(Textures.Sprites.MainBurnt.Layers,         animMineTime,  false);
			
			waterSplash = new Maximinus.Animation2D(Textures.Sprites.WaterSplash.Layers,     0.1001001f, false);
			bloodSplash = new Maximinus.Animation2D(Textures.Sprites.BloodSplash.Layers,     0.116783455f, false);
			bloodSide   = new Maximinus.Animation2D(Textures.Sprites.BloodSide.Layers,       0.116783455f, false);
			
			helmet = Textures.Sheet.SourceRectangle("helmet");
		}
		
		/// <summary>
		/// Starts far in the past so the held-jump boost ratio is already above 1 and the leg-run
		/// airborne check passes before the first jump.
		/// </summary>
		int jumpStartFrame = -100000;
		
		/// <summary>
		/// The collision outline is 2 pixels narrower than the sprite. Corner arrays are allocated
		/// once and reused on every collision test.
		/// </summary>
		public Character(bool useAutoDraw)
		{
			this.IsIntroMiner = false;
			
			// Graphics
			this.sprite = Textures.Sprites.MainIdle.Layers[0].Tex;
			this.origin = new Vector2(sprite.Width/2, sprite.Height/2);
			this.outline.Width  = sprite.Width ;
			this.outline.Width -= 2;
			this.outline.Height = sprite.Height;
			
			this.animatedPartPos = Maximinus.Drawing2D.RoundFloatPos(Draw2D.ScreenSize / 2.0f);
			
			// General allocations
			this.CollisionCornersCurrent = new Point[4];
			this.CollisionCornersNext    = new Point[4];
			this.CollisionCornersLiquids = new Point[4];
			
			this.swimTransition = new Maximinus.ObjDrawUpdateWithTransition(0.5f, false, true, false);
			
			this.Alive = false;
			this.Money = 0;
			
			this.fallDuringMaxVelo = new Maximinus.Timer(true);
		}
		
		/// <summary>
		/// Rebuilds the full starting state. Position is the start cell plus the shop offset in
		/// cells, scaled by CellSize, plus origin: an offset of (3, 5) gives origin + (3·CellSize,
		/// 5·CellSize). Money-related resets of tool and shop are skipped when
		/// Menus.DontResetMoneyAndTools is set. Alive is set last.
		/// </summary>
		public void Reset()
		{
			PersistentEntities.ElevatorHasCatchedCharacter = false;
			Point posOffset = Level.Instance.StartCell.RealPosInLevel;
			posOffset.X += StartShopPos.OffsetChar.X;
			posOffset.Y += StartShopPos.OffsetChar.Y;
			
			this.position = this.origin + new Vector2(posOffset.X * DataTypes.CellSize, posOffset.Y * DataTypes.CellSize);
			UpdateOnPositionChanged();
			this.velocity = Vector2.Zero;
			
			
			this.hasFeetOnTheGround = false;
			this.veloSens = true;
			this.wantedDirection = Vector2.Zero;
			this.wantedJump = false;
			this.wantedActivate = false;
			this.wantedActivateBis = false;
			
			this.legState  = LegState.Idle;
			this.legAnimPlayer  .PlayAnimation(legIdle);
			this.mainState = MainState.Idle;
			this.mainAnimPlayer.PlayAnimation(this.IsIntroMiner ? introAnimIdle : mainIdle);
			
			this.CellSelected = CameraBoulder.TileInvalid;
			
			if (!Menus.DontResetMoneyAndTools)
				Tool.ChangeTool(Tool.ID.None);
			Tool.PickAxle.Reset();
			
			this.fallDuringMaxVelo.Stop();
			
			this.Swimming = false;
			this.oxygenRemaining = 1.0f;
			this.swimTransition.Shown = false;
			
			this.HasMinedDuringThisSwing = false;
			
			this.SkippingGravityOverSmallHoles = false;
			
			this.CheatOffsetPosition = Vector2.Zero;
			
			this.tieTransition = 0.0f;
			
			this.deathTime= -200;
			
			this.HelmetOffset = Vector2.Zero;
			
			this.DebugRotation = 0.0f;
			
			if (!Menus.DontResetMoneyAndTools)
				Shop.Instance.ResetIsBought();
			Tool.ResetAll();
			this.Alive = true;
		}
		
		/// <summary>
		/// Duration given to fallDuringMaxVelo. A landing at more than 10.8 vertical speed kills
		/// only once this has run out.
		/// </summary>
		readonly float FallMaxTime = 0.350f;
		/// <summary>
		/// Above this speed while swimming, Update damps the velocity by 5% per update.
		/// </summary>
		readonly float SwimVeloMax = 5.0f;
		
		/// <summary>
		/// Collision rectangle centred on position. It is refreshed only by
		/// UpdateOnPositionChanged.
		/// </summary>
		Rectangle outline = Rectangle.Empty;
		Vector2 position;
		Vector2 velocity = Vector2.Zero;
		
		/// <summary>
		/// Must follow every write to position, so that posInLevel, outline and
		/// CollisionCornersCurrent agree with it.
		/// </summary>
		void UpdateOnPositionChanged()
		{
			this.posInLevel = CameraBoulder.Instance.WorldPosToLevelPos(Maximinus.Utils.Vec2ToPoint(this.position));
			
			outline.X = (int)position.X - outline.Width/2;
			outline.Y = (int)position.Y - outline.Height/2;
			
			Maximinus.Utils.Rectangle_GetCorners(outline, CollisionCornersCurrent);
		}
		
		// Collision
		Point[] CollisionCornersCurrent;
		/// <summary>
		/// Scratch buffer overwritten by each call to
		/// Test_NewPosition_CollisionAgainst_LevelGeometry.
		/// </summary>
		Point[] CollisionCornersNext;
		/// <summary>
		/// Corners of the outline shrunk by 5 pixels per side, used only for the liquid checks.
		/// </summary>
		Point[] CollisionCornersLiquids;
		
		/// <summary>
		/// Runs while vertical speed stays above 10.8; it is stopped as soon as the speed drops.
		/// </summary>
		Maximinus.Timer fallDuringMaxVelo;
		
		public bool Alive;
		public int Money;
		
		/// <summary>
		/// 1 means full. It drains by 1/600 per update underwater (600 updates from full) and
		/// refills by 1/240 per update otherwise (240 updates).
		/// </summary>
		public float oxygenRemaining;
		
		/// <summary>
		/// Visual-only offset added in Draw. Update moves each component 1 pixel toward zero per
		/// call, so a snap in position is shown gradually.
		/// </summary>
		public Vector2 CheatOffsetPosition;
		
		bool hasFeetOnTheGround = false;
		
		bool veloSens; // true = right; false = left
		bool Swimming;
		
		bool HasMinedDuringThisSwing;
		
		/// <summary>
		/// True on updates where gravity is skipped so a fast runner crosses a one-cell hole. The
		/// leg and body states then keep the run animation.
		/// </summary>
		bool SkippingGravityOverSmallHoles;
		
		public void SetImpulse(Vector2 veloImpulse)
		{
			this.velocity += veloImpulse;
		}
		
		public bool Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2 velocityFactor)
		{
			return Test_NewPosition_CollisionAgainst_LevelGeometry(velocityFactor, false);
		}
		
		/// <summary>
		/// Tests the outline moved by velocity scaled per axis: UnitY tests the vertical move only,
		/// One the full move, and Zero the current spot. The drowned body uses a fixed 33×24 box.
		/// The quick test counts any cell whose BaseType is not None; otherwise a cell blocks when
		/// it cannot receive a new solid. Elevator cells never block, and the first blocking corner
		/// returns true.
		/// </summary>
		public bool Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2 velocityFactor, bool quickTest_CenterPos_NoDynItems)
		{
			Vector2 WantedPos = this.position + this.velocity*velocityFactor;
			
			if (mainState == MainState.Drowned)
			{
				Rectangle outlineDrowned = new Rectangle((int)WantedPos.X-16, (int)WantedPos.Y-15, 33, 24);
				Maximinus.Utils.Rectangle_GetCorners(outlineDrowned, CollisionCornersNext);
			}
			else
			{
				Rectangle outline = new Rectangle((int)WantedPos.X - this.outline.Width/2, (int)WantedPos.Y - this.outline.Width/2, this.outline.Width, this.outline.Height);
				Maximinus.Utils.Rectangle_GetCorners(outline, CollisionCornersNext);
			}
			
			foreach(Point corner in this.CollisionCornersNext)
			{
				Point cornerLevel = CameraBoulder.Instance.WorldPosToLevelPos(corner);
				Cell targetCell = Level.Instance.GetCell(cornerLevel);
					
				if(quickTest_CenterPos_NoDynItems
				   ? targetCell.BaseType != BoulderDataTypes.BaseType.None
				   : ! targetCell.CanReceiveNewSolid)
				{
					if(targetCell.BaseType != BaseType.Elevator) 
						return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Swimming requires all four inset corners to be in water. Acid or lava at any single
		/// corner burns a living character.
		/// </summary>
		void Check_Interaction_Liquids()
		{
			Maximinus.Utils.Rectangle_GetCorners(new Rectangle(this.outline.X+5, this.outline.Y+5, this.outline.Width-10, this.outline.Height-10), this.CollisionCornersLiquids);
			int nbLiquids = 0;
			foreach(Point corner in this.CollisionCornersLiquids)
			{
				// On test le liquide actuel
				int liquid = Level.Instance.GetLiquid(corner);
				
				if(liquid != -1)
				{
					switch(DynamicItem.items[liquid].LiquidType)
					{
					case LiquidType.Water:
						++nbLiquids;
						break;
					case LiquidType.Acid:
					case LiquidType.Lava:
						
						if(this.Alive)
							Kill(MainState.Burnt, null);
						
						break;
					}
				}
			}
			
			bool SwimmingPreviously = this.Swimming;
			// Three corners in water out of four still counts as not swimming.
			this.Swimming = nbLiquids == 4;
			
			if(SwimmingPreviously != this.Swimming)
				SwimStateChanged();
			
			if(Alive)
			{
				if(Swimming)
				{
					this.oxygenRemaining -= 1.0f/(100.0f*6.0f);
					
					if(this.oxygenRemaining <= 0.0f)
						Kill(MainState.Drowning, null);
				}
				else if(this.oxygenRemaining != 1.0f)
				{
					this.oxygenRemaining += 1.0f/(60.0f*4.0f);
					if(this.oxygenRemaining >= 1.0f)
					{
						this.oxygenRemaining = 1.0f;
						this.swimTransition.Shown = false;
					}
				}
					
			}
			else
				this.swimTransition.Shown = false;
			
			// The warning loop plays only while alive, underwater and below half oxygen.
			AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.Warning] = (this.Alive && this.Swimming && this.oxygenRemaining < 0.5f);
		}
		
		/// <summary>
		/// Runs on entering and on leaving the water. A splash plays only once the previous splash
		/// has finished, and only if one of the two cells above has no liquid, meaning near the
		/// surface. A drowned body still splashes.
		/// </summary>
		void SwimStateChanged()
		{
			if(Alive || mainState == MainState.Drowned)
			{
				bool PlaySplashAnim = splashAnimPlayer.Animation == null || this.splashAnimPlayer.IsFinished;
				if(PlaySplashAnim)
				{
					PlaySplashAnim = Level.Instance.GetCell(posInLevel.X,posInLevel.Y-1).NbLiquids == 0
					              || Level.Instance.GetCell(posInLevel.X,posInLevel.Y-2).NbLiquids == 0;
				}
				
				if(PlaySplashAnim)
				{
					this.splashAnimPlayer.ReplayAnimation(waterSplash);
					splashPos = Position - Vector2.UnitY * DataTypes.CellSize * 0.25f;
					if(! this.IsIntroMiner) 
						AudioBoulder.PlaySFX(AudioBoulder.SFXID.Plouf);
				}
			}

			
			if(this.Swimming)
				this.swimTransition.Shown = true;
		}
		
		/// <summary>
		/// Kills by crushing when a current corner lies inside the outline of the dynamic solid
		/// that occupies its cell.
		/// </summary>
		void Check_Interaction_Solid()
		{
			foreach (Point corner in this.CollisionCornersCurrent)
			{
				// Kill clears Alive partway through the loop, so the remaining corners are
				// skipped.
				if(! Alive) // Check si on appel ce code apres la mort, le loop "foreach" a en effet pas terminer, alors ainsi evite de se crusher faux pendent une animation de mort!
					break;
				
				Cell cell = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(corner));
				int index = cell.SolidIndex;
				
				if(index != -1)
				{
					// On est toujours a l'intérieur de ce même item -> CRUSHED !
					if (DynamicItem.items[index].OutlineWorldCoord.Contains(corner))
						Kill(MainState.Crushed, bloodSide);
				}
			}
		}
		
		public void KillBloodExplosion() { Kill(MainState.Fallen, bloodSplash); }
		/// <summary>
		/// Does nothing if already dead, so the first cause of death in an update decides the
		/// animation. It plays the death sound and animation, starts the blood effect if one is
		/// given, counts the death, resets the tools and records deathTime.
		/// </summary>
		void Kill(MainState newMainState, Maximinus.Animation2D bloodAnim)
		{
			if(! Alive)
				return;
			
			switch(newMainState)
			{
			case MainState.Burnt:
				AudioBoulder.PlaySFX(AudioBoulder.SFXID.Burnt);
				mainAnimPlayer.PlayAnimation(mainBurnt);
				break;
			case MainState.Drowning:
				AudioBoulder.PlaySFX(AudioBoulder.SFXID.Drown);
				mainAnimPlayer.PlayAnimation(mainDrowning);
				legAnimPlayer.PlayAnimation(legRun);
				break;
			case MainState.Crushed:
			case MainState.Fallen:
				if(! Level.IsIntro || CameraBoulder.Instance.FrustrumRectangle.Intersects(this.outline))
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Crushed);
				mainAnimPlayer.PlayAnimation(this.IsIntroMiner ? introAnimCrush : mainCrush);
				break;
			}
			
			this.mainState = newMainState;
			
			if(bloodAnim != null)
				this.bloodAnimPlayer.ReplayAnimation(bloodAnim);
			
			Level.Instance.DeathCount++;
			
			Tool.Current.Reset();
			Tool.PickAxle.Transition.Shown = false;
			
			deathTime = Maximinus.MaximinusGame.CurrentFrame;
			
			Alive = false; // une fois Dead => Alive == false, le character n'a plus aucun manip a faire.
		}
		
		/// <summary>
		/// Steps run in a fixed order: forces, then jump and swing input, then vertical collision,
		/// then full collision, then the move. Death checks follow, and the animation states and
		/// mining come last. A dead character stops after the death checks.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			if(! Statics.input.PadIndexFound)
				return;
			
			// The main character updates every intro miner whenever its own outline is fully
			// inside the camera frustum.
			if(Level.IsIntro && this == Statics.mainChar)
			{
				foreach(Character introChar in Intro.IntroMiners)
				{
					if(CameraBoulder.Instance.FrustrumRectangle.Contains(outline))
						introChar.Update(gameTime);
				}
			}
			
			if(Level.IsIntro && this == Statics.mainChar /* Update only once */ && Intro.fallFinished && Swimming)
				return;
			
			if(Shop.Instance.Shown && Shop.Instance.CurrentMode == Shop.Mode.Shop && velocity != Vector2.Zero)
				this.velocity = Vector2.Zero;
			
			// While paused, a held secondary activation is dropped if the exit locator is running,
			// so the tool does not stay pressed.
			if
			(
				!Statics.UpdateGameplay
				|| Level.Instance == null
				|| !Level.Instance.Loaded
			)
			{
				if(this.wantedActivateBis && ExitLocator.UpdateGameplay)
					this.wantedActivateBis = false;
				
				return;
			}
			
			// An RPG that cannot fire yet releases the secondary activation.
			if(this.wantedActivateBis && Tool.Current.Id == Tool.ID.RPG && !Tool.Current.rateOfFire.CanShoot(false))
				this.wantedActivateBis = false;
			
			this.SkippingGravityOverSmallHoles = false;
			float gravityUse = 1.0f;
			// A drowning body loses gravity and slows by 5% per update. A drowned body in water
			// gets -0.1 gravity and rises. On land it stops vertically and falls normally.
			switch(mainState)
			{
			case MainState.Drowning:
				gravityUse = 0.0f;
				this.velocity *= 0.95f;
				break;
			case MainState.Drowned:
				if(this.Swimming)
					gravityUse = -0.1f;
				else
				{
					velocity.Y = 0.0f;
					gravityUse = 1.0f;
				}
				break;
			default:
				// Gravity is skipped when running at 4.455 or faster with vertical speed between 0
				// and 0.3, over a free cell that has blocked cells on both sides below.
				if(velocity.Y >= 0.0f && velocity.Y <= 0.30f && Math.Abs(velocity.X) >= 4.455f
				   && Level.Instance.GetCell(posInLevel.X-1, posInLevel.Y+1).CanReceiveNewSolid == false
				   && Level.Instance.GetCell(posInLevel.X+1, posInLevel.Y+1).CanReceiveNewSolid == false
				   && Level.Instance.GetCell(posInLevel.X  , posInLevel.Y+1).CanReceiveNewSolid == true)
				{
					SkippingGravityOverSmallHoles = true;
					gravityUse = 0.0f;
				}
				break;
			}
			
			// Gravity
			velocity.Y += Statics.Gravity * gravityUse;
			
			// Gravité max = 12
			velocity.Y = Math.Min(velocity.Y, Statics.MaxVeloY);
			
			// World Interactions
			if(Swimming)
			{
				float veloM = velocity.Length();
				
				if(veloM > this.SwimVeloMax)
				{
					this.velocity *= 0.95f;
					
					if     (velocity.Y > 1.2f) velocity.Y = MathHelper.Lerp(velocity.Y, 1.2f, 0.05f);
				}
			}
			
			this.velocity += Tool.Current.PullForce;
			this.velocity += PersistentEntities.PullForce;
				
			// Input : Jump
			if (wantedActivate || (IsIntroMiner && this.Alive && Maximinus.Utils.OneChanceOutOf(4)))
			{
				this.wantedActivate = false;
				
				LaunchActivate(gameTime);
			}
			{
				// Each wantedJump is consumed once. From the ground or water it sets vertical
				// speed to -0.4·JumpSpeed. While rising in the air, it instead adds lift that
				// fades over 15 frames: 5 frames in, the ratio is 0.333 and the lift is 0.6.
				if(wantedJump)
				{
					wantedJump = false;
					
					if(Swimming || HasFeetOnTheGround)
					{
						AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Jumping);
						
						velocity.Y = -Statics.JumpSpeed;
						
						if(this.mainState != MainState.ActivatePickAxle)
						{
							this.mainAnimPlayer.PlayAnimation(mainJump);
							this.mainState = MainState.Jump;
						}
						
						if(Swimming)
						{
							// The swim kick restarts only once the current one is past half its
							// frames, so repeated presses do not restart it every frame.
							if(legAnimPlayer.Animation != legSwim || legAnimPlayer.FrameIndex > legSwim.FrameCount/2)
							{
								this.legAnimPlayer.ReplayAnimation(legSwim);
								this.legState = LegState.Swim;
							}
						}
						this.velocity.Y *= 0.4f;
						
						this.jumpStartFrame = Maximinus.MaximinusGame.CurrentFrame;
					}
					else if(velocity.Y < 0.0f)
					{
						float ratio = (Maximinus.MaximinusGame.CurrentFrame - this.jumpStartFrame)/15.0f;
						if(ratio < 1.0f)
							velocity.Y -= MathHelper.Lerp(0.90000004f, 0.0f, ratio);
					}
					
					// Jumping releases the elevator's hold unless a catch change is in progress.
					if(PersistentEntities.ElevatorHasCatchedCharacter && ! PersistentEntities.ElevatorCatchChange.Started)
					{
						PersistentEntities.ElevatorHasCatchedCharacter = false;
						PersistentEntities.DroppedFromElevatorAt = Maximinus.MaximinusGame.CurrentFrame;
					}
				}
			}
			
			// Safeguards
			this.velocity.Y = MathHelper.Clamp(this.velocity.Y, -Statics.MaxVeloY, Statics.MaxVeloY);
			
			// Collision X inhibit
			if(Math.Abs(velocity.X) > Statics.RunSpeed) { velocity.X = MathHelper.Clamp(velocity.X, -Statics.RunSpeed, Statics.RunSpeed); }
			else if(velocity.X != 0.0f)
			{
				velocity.X *= HasFeetOnTheGround ? 0.85f : 0.92f; // friction
				if(Math.Abs(velocity.X) < 0.01f) { velocity.X = 0.0f; }
			}
			
			// Collision Gliding Reset
			this.hasFeetOnTheGround = false;
			
			// Collision
			if(Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.UnitY))
			{
				this.hasFeetOnTheGround = velocity.Y >= 0.0f;
				
				if(! this.HasFeetOnTheGround && Level.Instance.GetCell(posInLevel.X, posInLevel.Y-1).CanReceiveNewSolid)
				{
					float destOffset = CameraBoulder.Instance.LevelPosToWorldPos(posInLevel).X + DataTypes.CellSize / 2.0f;
					{
						destOffset += 4 * Math.Sign(this.position.X - destOffset);
					}
					this.CheatOffsetPosition = Vector2.UnitX * (this.position.X - destOffset)/2.0f;
					this.position.X = destOffset;
					--velocity.Y;
					
					UpdateOnPositionChanged();
				}
				
				// A landing is fatal only if falling faster than 10.8, not swimming, and the
				// max-speed fall timer has finished. Otherwise the jump pose plays unless a swing
				// is running.
				if (this.Alive && velocity.Y > 0.3f)
				{
					if (velocity.Y > 10.799999f && ! this.Swimming && fallDuringMaxVelo.Started && fallDuringMaxVelo.IsFinished(Maximinus.MaximinusGame.gameTime))
					{
						Kill(MainState.Fallen, bloodSplash);
					}
					else if (mainState != MainState.ActivatePickAxle)
					{
						mainState = MainState.Jump;
						mainAnimPlayer.PlayAnimation(mainJump);
					}
				}
				
				// Shrinks vertical speed by 1 toward zero until the next vertical step is free.
				// 3.5 becomes 2.5, then 1.5, then 0.5, then 0.
				do
				{
					if(Math.Abs(velocity.Y) > 1.0f)  velocity.Y -= Math.Sign(velocity.Y);
					else                             velocity.Y = 0.0f;
				}
				while(velocity.Y != 0.0f && Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.UnitY));
			}
			
			if(this.CheatOffsetPosition != Vector2.Zero)
			{
				if(Math.Abs(this.CheatOffsetPosition.X) > 1.0f)
				{
					this.CheatOffsetPosition.X -= Math.Sign(this.CheatOffsetPosition.X);
				}
				else this.CheatOffsetPosition.X = 0.0f;
				
				if(Math.Abs(this.CheatOffsetPosition.Y) > 1.0f)
				{
					this.CheatOffsetPosition.Y -= Math.Sign(this.CheatOffsetPosition.Y);
				}
				else this.CheatOffsetPosition.Y = 0.0f;
			}
			
			// Chute libre mortelle
			if(velocity.Y > 10.799999f)
			{
				if(! fallDuringMaxVelo.Started)
					fallDuringMaxVelo.Reset(Maximinus.MaximinusGame.gameTime, FallMaxTime);
			}
			else
			{
				fallDuringMaxVelo.Stop();
			}
			
			// Collision
			if(Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.One))
			{
				bool canStopCollisionX = false;
				
				if(Level.IsIntro && Alive && mainState != MainState.ActivatePickAxle && velocity.Y == 0.0f && velocity.X != 0.0f)
				{
					bool up1CollisionFreeContinue = true;
					int destX = posInLevel.X + Math.Sign(velocity.X);
					if(this.HasFeetOnTheGround)
					{
						for(int deltaY=1; (!canStopCollisionX && up1CollisionFreeContinue && deltaY <= 3); deltaY++)
						{
							up1CollisionFreeContinue = Level.Instance.GetCell(posInLevel.X, posInLevel.Y-deltaY).CanReceiveNewSolid == true;
							if(up1CollisionFreeContinue
							   && Level.Instance.GetCell(destX, posInLevel.Y-deltaY).CanReceiveNewSolid == true)
							{
								canStopCollisionX = true;
								AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Jumping);
								velocity.X = 0.0f;
								if(! Level.Instance.GetCell(posInLevel.X, posInLevel.Y-deltaY-1).CanReceiveNewSolid)
									velocity.Y = AutoJumpValues[2];
								else
									velocity.Y = AutoJumpValues[deltaY-1];
							}
						}
					}
				}
				
				if(! canStopCollisionX)
				{
					velocity.X *= 0.2f;
					if(Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.One)) velocity.X = 0.0f;
				}
			}

			// While the elevator holds the main character, the cabin position replaces movement.
			if(!IsIntroMiner && PersistentEntities.ElevatorHasCatchedCharacter)
			{
				position = PersistentEntities.ElevatorCabin.Position;
				velocity = Vector2.Zero;
			}
			else
				position += velocity;
			UpdateOnPositionChanged();
			
			// Apply global collision-works (as sub-easy death or else)
			{
				// Order matters: crushing first, then liquids, then a quick test at the current
				// spot. The quick test kills with a blood burst if a corner sits inside any
				// non-empty cell.
				Check_Interaction_Solid();
				Check_Interaction_Liquids();
				
				// Only if is certain (hack)
				if(Alive && Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.Zero, true))
					KillBloodExplosion();
			}
			
			if(!Alive)
			{
				// After four loops of the drowning animation, the body switches to the drowned
				// state and floats.
				if(mainState == MainState.Drowning && this.mainAnimPlayer.TotalFramesPlayed > (mainDrowning.FrameCount * 4))
				{
					mainState = MainState.Drowned;
					mainAnimPlayer.PlayAnimation(mainDrowned);
				}
				
				// Go away, no update of animation for dead
				return;
			}
			
			// Facing follows steering. A tool that inhibits direction still lets the stick turn
			// the main character once its X magnitude is above 0.2.
			if(wantedSteer != 0.0f)
				veloSens = wantedSteer > 0.0f;
			else if(Tool.Current.InhibitDirection && Math.Abs(Statics.input.CurrentDirectionAllSticks.X) > 0.2f && !IsIntroMiner)
				veloSens = Statics.input.CurrentDirectionAllSticks.X > 0.0f;
			
			// Miner force place
			if(
				IsIntroMiner
				&& this.hasFeetOnTheGround && this.veloSens
				&& Level.Instance.GetCell(new Point(posInLevel.X+1, posInLevel.Y)).BaseType == BaseType.None
			   )
			{
				this.veloSens = false;
				BaseType SECOND_LINE    = Level.Instance.GetCell(new Point(posInLevel.X+1, posInLevel.Y)).BaseType;
				if(SECOND_LINE == BaseType.None || SECOND_LINE == BaseType.Unbreakable)
				{
					this.introMinerMineDown = true;
				}
			}
				
			switch(legState)
			{
			case LegState.Idle:
				if(this.velocity.X != 0.0f)
				{
					this.legState = LegState.Run;
					this.legAnimPlayer.PlayAnimation(legRun);
				}
				break;
			case LegState.Run:
				// Legs go idle when stopped, or after more than 10 frames airborne since the jump
				// start, unless gravity is being skipped over a hole.
				if(this.velocity.X == 0.0f
				   || (!this.HasFeetOnTheGround && (Maximinus.MaximinusGame.CurrentFrame-jumpStartFrame) > 10
				   	&& !this.SkippingGravityOverSmallHoles)
				)
				{
					this.legState = LegState.Idle;
					this.legAnimPlayer.PlayAnimation(legIdle);
				}
				break;
			case LegState.Swim:
				if(this.legAnimPlayer.IsFinished)
				{
					if(!Swimming || HasFeetOnTheGround)
					{
						this.legState = LegState.Idle;
						this.legAnimPlayer.PlayAnimation(legIdle);
					}
				}
				break;
			}
			
			// Jump and pickaxe poses return to idle only when their animation finishes.
			switch(mainState)
			{
			case MainState.Idle:
				if(this.HasFeetOnTheGround && (Math.Abs(velocity.X)) > 0.0f)
				{
					this.mainAnimPlayer.PlayAnimation(mainRun);
					this.mainState = MainState.Run;
				}
				break;
			case MainState.Run:
				if(this.velocity.X == 0.0f || (!this.HasFeetOnTheGround && !this.SkippingGravityOverSmallHoles))
				{
					this.mainAnimPlayer.PlayAnimation(this.IsIntroMiner ? introAnimIdle : mainIdle);
					this.mainState = MainState.Idle;
				}
				break;
			case MainState.Jump:
			case MainState.ActivatePickAxle:
				if(this.mainAnimPlayer.IsFinished)
				{
					this.mainAnimPlayer.PlayAnimation(this.IsIntroMiner ? introAnimIdle : mainIdle);
					this.mainState = MainState.Idle;
				}
				break;
			}

			// Find selected cell
			bool wantedDir_ACTIVATE_Vertical = Math.Abs(wantedDirection.Y) > 0.0f && Math.Abs(wantedDirection.Y) > Math.Abs(wantedDirection.X);
			bool wantedDir_ACTIVATE_Ground = wantedDir_ACTIVATE_Vertical && wantedDirection.Y > 0.0f;
			bool wantedDir_ACTIVATE_Up     = wantedDir_ACTIVATE_Vertical && wantedDirection.Y < 0.0f;
			bool wantedDir_ACTIVATE_Horiz  = Math.Abs(wantedDirection.X) >= Math.Abs(wantedDirection.Y); // On laisse les diagonales a Horiz
			
			if(IsIntroMiner && introMinerMineDown) {wantedDir_ACTIVATE_Horiz=false;wantedDir_ACTIVATE_Up=true;}
			
			// A cell is mined at most once per swing, and only in a frame window per direction:
			// row Y+1 needs frame 8 or later, row Y-1 frame 7 or earlier, and the side cell frame
			// 5 or later.
			bool wantedDir_ACTIVATE_Animation = this.mainState == MainState.ActivatePickAxle && !this.HasMinedDuringThisSwing;
			
			int animFrame = this.mainAnimPlayer.FrameIndex;
			if(wantedDir_ACTIVATE_Up) {CellSelected = new Point(PosLevel.X, PosLevel.Y+1);wantedDir_ACTIVATE_Animation &= animFrame >= 8;}
			else if(wantedDir_ACTIVATE_Ground) {CellSelected = new Point(PosLevel.X, PosLevel.Y-1);wantedDir_ACTIVATE_Animation &= animFrame <= 7;}
			else if(wantedDir_ACTIVATE_Horiz) {CellSelected = new Point(PosLevel.X+(veloSens?1:-1), PosLevel.Y);wantedDir_ACTIVATE_Animation &= animFrame >= 5;}
			else CellSelected = CameraBoulder.TileInvalid;
			
			Cell cellSelected = Level.Instance.GetCell(CellSelected);
			
			// A non-minable target is deselected. It clinks only in the mining window, only when
			// hitting a dynamic solid or unbreakable cell, and only while on screen.
			if(CellSelected != CameraBoulder.TileInvalid && !cellSelected.IsMinable)
			{
				if(wantedDir_ACTIVATE_Animation && (cellSelected.SolidIndex != -1 || cellSelected.BaseType == BaseType.Unbreakable))
				{
					if(CameraBoulder.Instance.FrustrumRectangle.Contains(Maximinus.Utils.Vec2ToPoint(Position)))
						AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.MiningUnbreakable);
				}
				wantedDir_ACTIVATE_Animation = false;
				
				CellSelected = CameraBoulder.TileInvalid;
			}
			
			// Mine opti : Lance la frame de mine seulement 1x (on desactive apres!)
			if(wantedDir_ACTIVATE_Animation && CellSelected != CameraBoulder.TileInvalid)
			{
				HasMinedDuringThisSwing = true;
				Level.Instance.MineCell(CellSelected);
			}
		}
		
		// Axe
		void LaunchActivate(GameTime gameTime)
		{
			this.mainState = MainState.ActivatePickAxle;
			this.HasMinedDuringThisSwing = false;
			this.mainAnimPlayer.PlayAnimation(this.IsIntroMiner ? introAnimMining : mainActivatePickAxle);
		}
		
		/// <summary>
		/// Auto-climb vertical speeds, indexed by the number of cells to climb minus one; index 2
		/// is also used when headroom is short.
		/// </summary>
		private static readonly float[] AutoJumpValues = new float[] {-7.0f, -7.5f, -8.5f};
		
		/// <summary>
		/// When dead, A restarts only after the death animation has finished and more than 120
		/// frames have passed. X is ignored during a swing. Both are ignored while the tool
		/// inhibits direction.
		/// </summary>
		public void HandleInput(Buttons b)
		{
			if(!Alive)
			{
				if(b == Buttons.A && this.mainAnimPlayer.IsFinished && Maximinus.MaximinusGame.CurrentFrame-this.deathTime > 2*60)
					Reset();
				
				return;
			}
			
			switch(b)
			{
			case Buttons.A:
				if(!Tool.Current.InhibitDirection)
					wantedJump = true;
				break;
			case Buttons.X:
				if(mainState != MainState.ActivatePickAxle && !Tool.Current.InhibitDirection)
					wantedActivate = true;
				break;
			}
		}
		
		/// <summary>
		/// Each call adds 20% of RunSpeed per unit of steering. Update's clamp and friction keep
		/// the total bounded.
		/// </summary>
		public void HandleInput(Vector2 dir)
		{
			if(!Alive || Tool.Current.InhibitDirection || !Statics.UpdateGameplay)
			{
				this.wantedDirection = Vector2.Zero;
				return;
			}
			
			this.wantedDirection = dir;
			
			if(wantedSteer != 0.0f)
				this.velocity.X += wantedSteer * Statics.RunSpeed * 0.2f;
		}
		
		bool wantedJump;
		bool wantedActivate;
		bool wantedActivateBis;
		Vector2 wantedDirection;
		
		Point posInLevel;
		public Point CellSelected;
		/// <summary>
		/// Tie swing in the range -1 to 1. The sign chooses the flip; the magnitude chooses the
		/// frame.
		/// </summary>
		float tieTransition;
		
		/// <summary>
		/// The frame index is |tieTransition| × (layers − 1); with 9 layers and 0.5 that is frame
		/// 4. At the extreme frame, a pulse drops back by 0 to 3 frames, because the ratio maps to
		/// 0.125–0.875 and is then multiplied by 4.
		/// </summary>
		void DrawTie(GameTime gameTime, Vector2 displayPos, float rotation)
		{
			if(this.IsIntroMiner)
				return;
			
			switch(mainState)
			{
			case MainState.Crushed:
			case MainState.Fallen:
			case MainState.Drowned:
			case MainState.Burnt:
				return;
			}
			
			if(Statics.UpdateGameplay)
			{
				if(Math.Abs(velocity.X) > 2.0f)
					tieTransition += velocity.X * 0.025f;
				else
					tieTransition *= 0.9f;
			}
			tieTransition = MathHelper.Clamp(tieTransition, -1.0f, 1.0f);
			int i = Math.Abs((int)(tieTransition*(Textures.Sprites.Tie.Layers.Length-1)));
			if(Statics.UpdateGameplay && i == (Textures.Sprites.Tie.Layers.Length-1))
			{
				float ratio = Maximinus.MaximinusGame.PulsingRatio(gameTime, 0.3f);
				ratio = MathHelper.Lerp(0.125f, 0.875f, ratio);
				i -= (int)(ratio*4.0f);
			}
			Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw
			(
				Textures.Sprites.Tie.Layers[i].Tex, Maximinus.Drawing2D.RoundFloatPos(displayPos), null, Color.White,
				rotation, Vector2.One*(Textures.Sprites.Tie.Layers[0].Tex.Width/2), 1.0f, (tieTransition > 0.0f ? SpriteEffects.FlipHorizontally : SpriteEffects.None), 0f
			);
		}
		/// <summary>
		/// Draw order layers the sprites: tools below, legs, body, tie, intro helmet, tools above,
		/// splash, and blood when dead. While gameplay is paused, animation speed is 0 so frames
		/// freeze. In the intro, the main character also draws the intro miners and the warning
		/// sign. It also draws the pickaxe falling and spinning five turns over 3 seconds, which
		/// ends the intro on arrival.
		/// </summary>
		public void Draw(GameTime gameTime)
		{
			if(Level.IsIntro && this == Statics.mainChar)
			{
				Maximinus.MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW INTRO MINERS", Color.Bisque);
				foreach(Character introChar in Intro.IntroMiners)
				{
					if(CameraBoulder.Instance.FrustrumRectangle.Contains(outline))
						introChar.Draw(gameTime);
				}
				
				if(CameraBoulder.Instance.FrustrumRectangle.Intersects(Intro.WarningWorldRectangle))
				{
					Vector2 warningPos = CameraBoulder.Instance.LevelPosToScreenPos(new Point(39, 93));
					Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw
					(
					 Textures.Sheet.Texture, warningPos, Intro.WarningAccidents, Color.White
					);
					
					Maximinus.MaximinusGame.Draw2D.DrawStringWithSelectEffect
					(
						Intro.daysRandom.ToString("0"), warningPos + new Vector2(140.0f, 13.0f), Color.Black, new Color(230, 0, 0), 2.0f, 1.0f
					);
				}
				
				if(Intro.fallFinished && !Intro.AllFinished)
				{
					float ratio = Maximinus.Timer.Ratio(gameTime, Intro.pickaxeStartTime, 3.0d);
					Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw
					(
					 Textures.Sheet.Texture, new Vector2(Maximinus.MaximinusGame.Draw2D.ScreenSize.X/2.0f, MathHelper.Lerp(-400.0f, Maximinus.MaximinusGame.Draw2D.ScreenSize.Y + 100.0f, ratio)), Tool.PickAxle.iconRect, Color.White, ratio*MathHelper.Pi*2f*-5f, Maximinus.Utils.PointToVec2(Shop.IconSize)*0.5f, 1.0f, SpriteEffects.None, 0f
					);
					if(ratio >= 1.0f)
					{
						AudioBoulder.PlaySFX(AudioBoulder.SFXID.Plouf);
						Intro.AllFinished = true;
					}
				}
				
				Maximinus.MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW INTRO MINERS");
			}
			
			if(!this.IsIntroMiner)
				Maximinus.MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW CHAR", Color.Peru);
			
			float rotation  = this.DebugRotation;
			
			SpriteEffects flip = veloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
			
			float animatedSpeed = 1.0f;
			switch(mainState)
			{
			// The run animation speed follows horizontal speed, so the steps match the motion.
			case MainState.Run:    animatedSpeed = Math.Abs(this.velocity.X);      break;
			case MainState.Fallen: animatedSpeed = 2.0f; break;
			}
			
			Vector2 charDisplayPos = Maximinus.Drawing2D.RoundFloatPos(CameraBoulder.Instance.WorldToScreenPos(this.Position));
			Vector2 displayPos     = charDisplayPos + this.CheatOffsetPosition;
			
			if(! IsIntroMiner)
				Tool.Current.DrawBelowCharacter(charDisplayPos, veloSens, mainState, this.CheatOffsetPosition);
			if(this.IsIntroMiner || ! Level.IsIntro)
				Tool.PickAxle.DrawBelowCharacter(charDisplayPos, veloSens, mainState, this.CheatOffsetPosition);
			
			// Legs are drawn only while alive or drowning; other death poses are full-body.
			if(Alive || mainState == MainState.Drowning)
			{
				float framesPerSpeed = 1.0f;
				if(! Statics.UpdateGameplay) framesPerSpeed = 0.0f;
				else if(legState == LegState.Run) framesPerSpeed = Math.Abs(this.velocity.X);
				
				this.legAnimPlayer.Draw(gameTime, Draw2D.SpriteBatch, displayPos, framesPerSpeed, rotation, veloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.0f, Color.White);
			}
			
			this.mainAnimPlayer.Draw(gameTime, Draw2D.SpriteBatch, displayPos, Statics.UpdateGameplay ? animatedSpeed : 0.0f, rotation, flip, 0.0f, Color.White);
			
			DrawTie(gameTime, displayPos, rotation);
			
			if(Level.IsIntro && ! IsIntroMiner)
			{
				Draw2D.SpriteBatch.Draw
				(
				 Textures.Sheet.Texture, displayPos+HelmetOffset, helmet, Color.White,
				 HelmetOffset.Length()*0.1f, new Vector2(helmet.Width/2, helmet.Height/2), 1.0f,
				 flip, 0.0f
				 );
			}
			
			if(! IsIntroMiner)
				Tool.Current.DrawAboveCharacter(charDisplayPos, veloSens, mainState, this.CheatOffsetPosition);
			Tool.PickAxle.DrawAboveCharacter(charDisplayPos, veloSens, mainState, this.CheatOffsetPosition);
			
			if        (splashAnimPlayer.IsPlaying)
				splashAnimPlayer.Draw(gameTime, Draw2D.SpriteBatch, CameraBoulder.Instance.WorldToScreenPos(splashPos), 1.0f, 0.0f, SpriteEffects.None, 0.0f, Color.White);
			 
			if(!Alive)
			{
				if(this.bloodAnimPlayer.IsPlaying)
					this.bloodAnimPlayer.DrawWithVerticalMirror(gameTime, Draw2D.SpriteBatch, displayPos, 0.0f);
			}
			if(! IsIntroMiner)
				Maximinus.MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW CHAR");
		}
		
	}
}
