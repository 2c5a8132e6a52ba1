/*
 * Defines the player's tools: a static registry built once by LoadContent, a current tool switched
 * by ChangeTool, and per-tool drawing, activation and reload gauges. Input reaches Activate, which
 * calls OnLaunch only when the character is alive, the press or release phase matches, the tool is
 * not already launched and its RateOfFire allows a shot. The character's draw pass calls
 * DrawBelowCharacter and DrawAboveCharacter. For the current tool these also draw the persistent
 * entities and tick every tool's gauge, so gauges refill only while that pass runs. ToolAnimated
 * passes empty sprite rectangles, so the base draws nothing, and draws an Animation2D faded by the
 * shared Transition.
 */
using System;
using Maximinus;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    public class Tool
    {
        /// <summary>
        /// Set to null by LoadContent and replaced only through ChangeTool.
        /// </summary>
        public static Tool Current;
        /// <summary>
        /// Kept outside Tools; its ID value 10 lies past the last array index.
        /// </summary>
        public static Tool PickAxle;
        /// <summary>
        /// ChangeTool indexes this array by the numeric ID, so each entry's position has to equal
        /// its ID value.
        /// </summary>
        public static Tool[] Tools;

        public readonly Tool.ID Id;
        /// <summary>
        /// ActualDraw skips a texture rectangle equal to Rectangle.Empty. The constructor requires
        /// iconRect to match Shop.IconSize for IDs below None.
        /// </summary>
        public readonly Rectangle TexRender1, TexRender2, iconRect;

        /// Where should the first texture be offseted ?
        protected readonly Vector2 origin1, origin2;
        /// <summary>
        /// ActualDraw negates the X component when veloSens is true, so the sprite stays on the
        /// same side relative to the facing direction.
        /// </summary>
        protected Vector2 offset1;
        /// <summary>
        /// Applies only to TexRender1. A nonzero value makes ActualDraw flip vertically instead of
        /// horizontally.
        /// </summary>
        private readonly float rotation1;
        public readonly int Price;
        public readonly string Description;
        public ObjDrawUpdateWithTransition Transition;
        /// <summary>
        /// Input phase that Activate accepts. The constructor forces Press for the Parachute ID,
        /// whatever is passed.
        /// </summary>
        protected readonly Utils.Input.PressOrRelease ActivateOnPressOrRelease;
        /// <summary>
        /// Activate sets this before calling OnLaunch and ignores input while it is true. Reset
        /// clears it, and overrides may clear it inside OnLaunch.
        /// </summary>
        protected bool IsCurrentlyLaunched;
        /// <summary>
        /// Chooses which of the two draw passes calls ActualDraw.
        /// </summary>
        public bool DrawAboveChar;

        public RateOfFire rateOfFire;

        public static void LoadContent()
        {
            Current = null;
            // The pick axle has an explicit offset (-12,-3), a quarter-turn rotation, and a zero
            // reload and cost, so its gauge never restricts it.
            PickAxle = new Tool(ID.PickAxle, Textures.Sheet.SourceRectangle("pickaxleIcon"), Textures.Sheet.SourceRectangle("pickaxle"), Rectangle.Empty,
                false, "", 0, Utils.Input.PressOrRelease.Release,
                new Vector2(-12, -3), MathHelper.PiOver2, 0, 0, false);
            // The trailing None entry fills index 9, so ChangeTool(ID.None) selects a tool that
            // draws nothing.
            Tools = new Tool[]{
                new Grapplin("Anchor", 500),
                new Dynamite("Detonator", 1000),
                new Parachute("Smooth Impactor", 1500),
                new RPG("Obliterator", 3000, 0.0005f, 0.25f),
                new JetPack("Aviator", 5000, 0.002f, 0.005f),
                new BlockCreator("Renovator", 4000, 0.00027777778f, 0.5f),
                new WorldRotator("World Rotator", 10000, 0.00027777778f, 0.999f),
                new Elevator("Elevator", 7000, 0.00013888889f, 0.999f),
                new ExitLocator("Exit Locator", 1000 * 10, 0.00055555557f, 0.9999f),
                new Tool(ID.None, Rectangle.Empty, Rectangle.Empty, Rectangle.Empty,
                    false, "", 0, Utils.Input.PressOrRelease.Release, Vector2.Zero, 0, 0, 0, false) // At position index 9
            };
            // Runs after every tool constructor, so constructors that reach Reset can see
            // PersistentEntities.TNT still null.
            PersistentEntities.LoadContent();
        }

        /// Change current tool - does nothing if newTool is already Current
        public static void ChangeTool(ID newId)
        {
            // Returning here keeps the current tool's state instead of discarding and resetting
            // it.
            if (Current != null && newId == Current.Id)
                return;
            // The old tool is discarded before Current changes, so its cancel logic still sees
            // itself as current.
            if (Current != null)
                Current.Discard();
            Current = Tools[(int)newId];
            Current.Reset();
            GUI.Instance.ChangeCurrentTool_OldMenuBag(Current.iconRect);
        }

        /// <summary>
        /// Unlike Reset alone, this also refills every gauge to 1.
        /// </summary>
        public static void ResetAll()
        {
            foreach (Tool t in Tools)
            {
                t.Reset();
                t.rateOfFire.Reset();
            }
        }

        /// <summary>
        /// Looks up the icon rectangle on the sheet by the ID's name and uses Release activation,
        /// zero offset and zero rotation.
        /// </summary>
        public Tool(ID Id, Rectangle TexRender1, Rectangle TexRender2, bool DrawAboveChar, string description,
                    int price, float reloadTime, float ratioNeededByShot, bool isContinuousRatherThanDiscrete) : this(
                Id, Textures.Sheet.SourceRectangle(Id.ToString()),
                TexRender1, TexRender2, DrawAboveChar, description,
                price, Utils.Input.PressOrRelease.Release, Vector2.Zero, 0, reloadTime, ratioNeededByShot,
                isContinuousRatherThanDiscrete) { }

        private Tool(ID Id, Rectangle iconRect, Rectangle TexRender1, Rectangle TexRender2, bool DrawAboveChar,
            string description, int price, Utils.Input.PressOrRelease ActivateOnPressOrRelease, Vector2 offset, float rotation,
            float reloadTime, float ratioNeededByShot, bool isContinuousRatherThanDiscrete)
        {
            this.Id = Id;
            this.iconRect = iconRect;
            this.TexRender1 = TexRender1;
            this.TexRender2 = TexRender2;
            this.Price = price;
            // For a price of 500, this gives "Price : " plus the converted number, " $", a line
            // break and then the caller's description.
            this.Description = "Price : " + Utils.IntToString_Alloc(Price) + " $" + Utils.newLine + description;
            this.Transition = new ObjDrawUpdateWithTransition(0.2f, false, true, false);
            // Half the sprite size, so sprites rotate and flip about their centre. An empty
            // rectangle gives a zero origin.
            this.origin1 = new Vector2(TexRender1.Width / 2, TexRender1.Height / 2);
            this.origin2 = new Vector2(TexRender2.Width / 2, TexRender2.Height / 2);
            this.offset1 = offset;
            this.rotation1 = rotation;
            this.ActivateOnPressOrRelease = this.Id == ID.Parachute ? Utils.Input.PressOrRelease.Press : ActivateOnPressOrRelease; // Parachute is special
            this.DrawAboveChar = DrawAboveChar;
            // The check applies only below None, so the None entry and PickAxle may carry any icon
            // size.
            if(Id < ID.None)
                if (iconRect.Width != Shop.IconSize.X || iconRect.Height != Shop.IconSize.Y)
                    throw new Exception("Tool Icon " + Id + " not correct size : " + iconRect.Width + "/" + iconRect.Height);
            rateOfFire = new RateOfFire(reloadTime, ratioNeededByShot, isContinuousRatherThanDiscrete);
        }

        /// Resets the tool as if nothing had ever happened to it, but doesn't animate appearance
        /// Derived class overrides MUST call base class
        public virtual void Reset()
        {
            // Shows the tool instantly. The gauge is left alone; ResetAll refills it separately.
            Transition.Shown = true;
            IsCurrentlyLaunched = false;
        }

        public virtual void DrawPersistentItem() { }

        /// Discards the tool like when the player presses the button, but without animation
        /// Derived class overrides should not call base implementation since this would cancel the animation
        public virtual void Discard() { }

        /// Attract controler left pos (or rather, camera should be attracted that way)
        public virtual Vector2 PullForce { get { return Vector2.Zero; } }

        public virtual bool InhibitDirection { get { return false; } } // Can character control its orientation while in Rope state ?
        public virtual bool InhibitActivateBis { get { return false; } } // Is Character allowed to use Activate Bis while holding on to a Tool which gets activated via Activate ?

        public void DrawAboveCharacter(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            // Persistent entities are drawn in both passes, with the last argument telling them
            // which layer this is.
            if (this == Current)
                PersistentEntities.DrawAll(noOffsetPos, veloSens, mainState, cheatOffset, true);
            if(DrawAboveChar)
                ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
        }

        public virtual void DrawBelowCharacter(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            if (this == Current)
            {
                PersistentEntities.DrawAll(noOffsetPos, veloSens, mainState, cheatOffset, false);
                // Every tool's gauge ticks here, once per draw of the current tool, so inactive
                // tools also refill.
                foreach (Tool t in Tools)
                    t.rateOfFire.Update();
            }
            if (!DrawAboveChar)
                ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
        }

        public virtual void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            // Draws nothing for None, or for the pick axle while the character's own pick-axe
            // state is shown.
            if (Id == ID.None || Id == ID.PickAxle && mainState == Character.MainState.ActivatePickAxle)
                return;
            if (TexRender1 != Rectangle.Empty)
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset + offset1 * (Vector2.UnitY + Vector2.UnitX * (veloSens ? -1 : 1)),
                        TexRender1, Color.White * Transition.Transition, rotation1, origin1, 1, veloSens ?
                        (rotation1 == 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.FlipVertically) : SpriteEffects.None, 0f);
            // The second sprite is drawn at the unshifted position with no rotation.
            if (TexRender2 != Rectangle.Empty)
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset,
                        TexRender2, Color.White * Transition.Transition, 0, origin1, 1, veloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
        }

        public virtual void Activate(Utils.Input.PressOrRelease pressOrRelease)
        {
            // All four conditions must hold. CanShoot(true) plays the error sound when only the
            // gauge blocks the launch.
            if (Statics.mainChar.Alive)
                if (pressOrRelease == ActivateOnPressOrRelease)
                    if (!IsCurrentlyLaunched && rateOfFire.CanShoot(true))
                    {
                        // Set before OnLaunch so an override can clear it again for tools that
                        // fire and forget.
                        IsCurrentlyLaunched = true;
                        OnLaunch();
                    }
        }

        /// Called when the first launch for this Tool was done
        /// Derived class overrides should call base.OnLaunch()
        public virtual void OnLaunch() 
        {
            // Makes the tool visible on launch if a Reset or subclass had hidden it.
            if (!Transition.Shown)
                Transition.Shown = true;
        }

        /// <summary>
        /// Values 0 to 9 are positions in Tools; PickAxle is held separately.
        /// </summary>
        public enum ID
        {
            Grapplin = 0,
            TNT = 1,
            Parachute = 2,
            RPG = 3,
            JetPack = 4,
            BlockCreator = 5,
            WorldRotator = 6,
            Elevator = 7,
            ExitLocator = 8,
            None = 9,
            PickAxle = 10
        }

        /// Basically : gives the ability to shoot a Tool at most every reloadTime seconds
        public class RateOfFire
        {
            /// <summary>
            /// Shared by every tool, so one failure feedback window covers all of them. Its
            /// starting value lies far in the past.
            /// </summary>
            private static double LastFailTime = -100;
            public static double FailFeedbackTime = 0.25f;

            /// <summary>
            /// ratioPrevious holds the value before the last Shoot or refill step. CanShoot
            /// compares the two to tell a draining gauge from a refilling one.
            /// </summary>
            private float ratioCurrent, ratioPrevious;
            /// <summary>
            /// Added to ratioCurrent on each Update call. At 0.00027777778, an empty gauge needs
            /// 3600 calls to reach 1.
            /// </summary>
            private readonly float ReloadTimeByFrame;
            public readonly float RatioNeededByShot;
            private readonly bool IsContinuousRatherThanDiscrete;

            /// Completion percentage of the display of the Fail feedback - used in tools - Starts at 1, falls towards 0
            public static float LastFailTimeRatio { get { return Timer.Ratio(MaximinusGame.gameTime, LastFailTime, FailFeedbackTime); } }
            /// Gauge bar (On menu bag Icon) percentage
            public float RatioCurrent { get { return ratioCurrent; } }
            /// Can be shot at most - if this is smaller than 1 - every reloadTime seconds
            public bool IsRestricted { get { return RatioNeededByShot > 0; } }

            /// Tells us if the tool can currently be shot
            /// If Continuous ? Check if it hasn't just gone to 0 because that's unfair
            public bool CanShoot(bool feedbackIfCanNot)
            {
                // Continuous tools below 0.2 keep firing while the gauge is draining (current <
                // previous) and there is more than RatioNeededByShot left. Once the gauge is
                // refilling, they wait until it passes 0.2. For example, at 0.15 and falling with
                // a need of 0.005 the result is true; at 0.15 and rising it is false. Discrete
                // tools only need more than RatioNeededByShot.
                bool res = true;
                if (IsContinuousRatherThanDiscrete)
                {
                    if (ratioCurrent < 0.2f)
                    {
                        if (ratioCurrent < ratioPrevious)
                            res = (ratioCurrent > RatioNeededByShot);
                        else
                            res = ratioCurrent > 0.2f;
                    }
                    else
                        res = ratioCurrent > RatioNeededByShot;
                }
                else
                    res = ratioCurrent > RatioNeededByShot;
                // The sound plays again only after Timer.Ratio over FailFeedbackTime + 0.6 (0.85 s
                // by default) reaches 1, and that moment is stored in LastFailTime.
                if (!res)
                    if (feedbackIfCanNot)
                        if (Timer.Ratio(MaximinusGame.gameTime, LastFailTime, FailFeedbackTime + 0.6) >= 1)
                        {
                            LastFailTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
                            AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error);
                        }
                return res;
            }

            /// <summary>
            /// The gauge can go below zero here; Update clamps it on the next refill.
            /// </summary>
            public void Shoot()
            {
                ratioPrevious = ratioCurrent;
                ratioCurrent -= RatioNeededByShot;
            }

            public RateOfFire(float reloadTime, float ratioNeededByShot, bool isContinuousRatherThanDiscrete)
            {
                this.ReloadTimeByFrame = reloadTime;
                this.RatioNeededByShot = ratioNeededByShot;
                this.IsContinuousRatherThanDiscrete = isContinuousRatherThanDiscrete;
                // Starts full, with previous equal to current, so a continuous tool's first
                // CanShoot does not count as draining.
                Reset();
            }

            public void Reset()
            {
                ratioCurrent = 1;
                ratioPrevious = ratioCurrent;
            }

            public void Update()
            {
                // Refills only while gameplay updates and the gauge is restricted and not full. A
                // continuous tool held down with ActivateBis stops refilling while it can still
                // fire; discrete tools always refill.
                if (Statics.UpdateGameplay)
                    // If object needs restriction => shot rate != infinite
                    if (IsRestricted && ratioCurrent < 1)
                        if (!IsContinuousRatherThanDiscrete || !Statics.mainChar.WantedActivateBis || !CanShoot(false))
                        {
                            ratioPrevious = ratioCurrent;
                            ratioCurrent = Utils.clampRatio(ratioCurrent + ReloadTimeByFrame);
                        }
            }
        }
    }

    /// A Tool with its Anim always followed by UpdateGameplay == true
    /// If FlipSameAsCharacterVelocity, tool uses SpriteEffect.FlipHorizontally when the character does too
    /// i.e : direction of velo and draw of anim deported by offset1.X * (1, -1) of character direction
    /// If not FlipSameAsCharacterVelocity, nothing happens here
    class ToolAnimated : Tool
    {
        /// <summary>
        /// DrawWhenNotLaunched is the visibility Reset gives non-TNT tools, and
        /// FlipSameAsCharacterVelocity enables the horizontal flip when drawing.
        /// </summary>
        private bool FlipSameAsCharacterVelocity, DrawWhenNotLaunched;
        protected Animation2DPlayer AnimPlayer;
        protected Animation2D Anim;

        public ToolAnimated(ID id, Animation2D Anim, bool DrawAboveChar, bool FlipSameAsCharacterVelocity,
            bool DrawWhenNotLaunched, string description, int price, float reloadTime, float ratioNeededByShot,
            bool isContinuousRatherThanDiscrete)
            : base(id, Rectangle.Empty, Rectangle.Empty, DrawAboveChar, description, price, reloadTime, ratioNeededByShot,
            isContinuousRatherThanDiscrete)
        {
            this.Anim = Anim;
            this.FlipSameAsCharacterVelocity = FlipSameAsCharacterVelocity;
            this.DrawWhenNotLaunched = DrawWhenNotLaunched;
            // Anim doesn't always have an init, and in that case we need to init it ASAP, that is, now !!
            Reset();
        }

        /// <summary>
        /// This override is also called from the constructor, so it must cope with
        /// PersistentEntities not being loaded yet.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The detonator hides only when a TNT entity exists and is no longer alive. Otherwise
            // it stays shown from base.Reset.
            if (Id == Tool.ID.TNT)
            {
                if (PersistentEntities.TNT != null)
                    if (!PersistentEntities.TNT.Alive)
                        Transition.Shown = false;
            }
            else
                Transition.Shown = DrawWhenNotLaunched;
            // Restarts the animation from its first frame on every reset.
            AnimPlayer.ReplayAnimation(Anim);
        }

        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
            // The animation is drawn at the unmirrored offset, and only while the fade is above
            // zero. Its rate argument is 1 while gameplay updates and 0 otherwise.
            if (Transition.Transition > 0)
            {
                AnimPlayer.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch,
                                        noOffsetPos + cheatOffset + offset1, Statics.UpdateGameplay ? 1 : 0, 0,
                                        FlipSameAsCharacterVelocity && veloSens ?
                                            SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f, Color.White * Transition.Transition);
            }
        }
    }
}
