/*
 * Drives the parachute tool through three animations. Pressing opens it with the opening
 * animation. The looping running animation follows, slowing falls through PullForce. Landing, or
 * releasing after half a second, discards it. A discarded parachute becomes a persistent entity
 * drawn by DrawPersistentItem, rising one unit per gameplay frame. When its discard animation
 * ends, it fades out, then the tool resets and the entity ends.
 */
using Maximinus;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    class Parachute : ToolAnimated
    {
        // Starts at Running->Anim, going to Anim, then AnimRunning, then AnimDiscard and then back to Anim
        // AnimationRunning shows when parachute's speed : -Vector.Y = running
        private Animation2D AnimRunning, AnimDiscard;
        private double startTime; // after we press, it takes a while before we can discard the parachute

        public Parachute(string description, int price) : base(Tool.ID.Parachute,
            new Animation2D(MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "ParachuteInGame").Layers, 0.0333f, false),
            false, false, false, description, price, 0, 0, false)
        {
            // 2 other anims
            this.AnimRunning = new Animation2D(MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "ParachuteRunning").Layers, 0.1f, true);
            this.AnimDiscard = new Animation2D(MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "ParachuteDiscard").Layers, 0.05f, false);
        }

        /// If currently launched ?
        /// Discard or does nothing
        /// Not currently launched ? Use base
        public override void Activate(Utils.Input.PressOrRelease pressOrRelease)
        {
            // While launched, only a Release at least 0.5 s after startTime discards; any other
            // input is ignored. Since Tool forces Press activation for this ID, a press opens it.
            if (IsCurrentlyLaunched)
                if (pressOrRelease == Utils.Input.PressOrRelease.Release)
                    if (Timer.Ratio(MaximinusGame.gameTime, startTime, 0.5) >= 1)
                        Discard();
                    else
                        return;
                else
                    return;
            else
                base.Activate(pressOrRelease);
        }

        public override void OnLaunch()
        {
            base.OnLaunch();
            // Ends any previously discarded parachute still floating away before opening a new
            // one.
            PersistentEntities.Parachute.End();
            AnimPlayer.ReplayAnimation(Anim);
            startTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.Parachute);
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void DrawPersistentItem()
        {
            if (Statics.UpdateGameplay)
                PersistentEntities.Parachute.Position -= new Vector2(0, 1);
            Vector2 screenPos = CameraBoulder.Instance.WorldToScreenPos(PersistentEntities.Parachute.Position);
            // Two stages after the discard animation ends: first start the fade out, then, once
            // the fade reaches 0, reset the tool and end the entity.
            if (AnimPlayer.IsFinished)
                if (Transition.Shown)
                    Transition.Shown = false;
                else if (Transition.Transition == 0)
                {
                    Reset();
                    PersistentEntities.Parachute.End();
                }
            base.ActualDraw(screenPos, true, Character.MainState.Run, Vector2.Zero);
        }

        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            // While discarding, the animation is drawn only by DrawPersistentItem at the entity's
            // position.
            if (AnimPlayer.Animation == AnimDiscard) // Discard overrides this
                return;
            base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
            // The one-shot opening animation hands over to the looping running animation when it
            // finishes.
            if (AnimPlayer.IsFinished)
                AnimPlayer.ReplayAnimation(AnimRunning);
            // Touching the ground while gliding discards the parachute automatically.
            if (AnimPlayer.Animation == AnimRunning && Statics.mainChar.HasFeetOnTheGround)
                Discard();
        }

        public override void Discard()
        {
            if (IsCurrentlyLaunched)
            {
                IsCurrentlyLaunched = false;
                // The entity starts at the character's drawn position, including the cheat offset.
                PersistentEntities.Parachute.Start(Statics.mainChar.Position + Statics.mainChar.CheatOffsetPosition);
                AnimPlayer.ReplayAnimation(AnimDiscard);
            }
        }

        public override Vector2 PullForce
        {
            get
            {
                // Only while gliding and moving with positive VelocityY: a VelocityY of 10 returns
                // (0, -1.5).
                if (AnimPlayer.Animation == AnimRunning)
                    if (Statics.mainChar.VelocityY > 0)
                        return -0.15f * Vector2.UnitY * Statics.mainChar.VelocityY;
                return Vector2.Zero;
            }
        }
    }
}
