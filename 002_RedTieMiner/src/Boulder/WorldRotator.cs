/*
 * WorldRotator flips gravity instead of firing a projectile; its speed is 0. Pressing starts
 * aiming, unless the character is near the start cell, in which case it plays an error sound and
 * starts a warning timer. While aiming, the stick's X picks the side, and an arrow at the screen
 * centre grows and flips toward it. Releasing calls OnProjectileLaunch, which records the time,
 * sets SensRotationInverse and calls Level.ChangeGravity. ActualDraw then returns to None at once.
 * LaunchRatio and WarningRatio report 0-to-1 progress and use -1 to mean idle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder
{
    class WorldRotator : AimAndReleaseTool
    {
        public static float SensRotationInverse = 0;
        /// <summary>
        /// This static is separate from the base class's own LaunchTime, which
        /// base.OnProjectileLaunch still sets.
        /// </summary>
        static double LaunchTime = -1;
        public static double LaunchRatio
        {
            get
            {
                // Reading this property has a side effect: once a full second has passed, it
                // resets the time to -1 and afterwards keeps returning 1.
                if (LaunchTime == -1)
                    return 1;
                float ratio = Maximinus.Timer.Ratio(MaximinusGame.gameTime, LaunchTime, 1);
                if (ratio >= 1)
                    LaunchTime = -1;
                return ratio;
            }
        }

        static double WarningTime = -1;
        public static float WarningRatio
        {
            get
            {
                if (WarningTime == -1)
                    return 1;
                // The warning works the same way as LaunchRatio, but over 3 seconds.
                float ratio = Maximinus.Timer.Ratio(MaximinusGame.gameTime, WarningTime, 3);
                if (ratio >= 1)
                    WarningTime = -1;
                return ratio;
            }
        }
        float scaleX;
        bool sens;

        Rectangle destRect;

        public WorldRotator(string description, int price, float reloadTime, float ratioNeeded)
            : base(ID.WorldRotator, Textures.Sheet.SourceRectangle("AimArrow"), Rectangle.Empty, 0, false, description, price, reloadTime, ratioNeeded)
        {
            // The arrow is drawn 150 pixels above the vertical screen centre, at the texture's
            // height; its X and width are set when aiming begins.
            destRect = new Rectangle(0, MaximinusGame.Draw2D.ScreenSizePoint.Y / 2 - 150, 0, TexRender1.Height);
        }

        public override void Activate(Utils.Input.PressOrRelease pressOrRelease)
        {
            // Keeping the previous status lets the code react only to the step into Aiming, not to
            // every press.
            Status previousStatus = status;
            base.Activate(pressOrRelease);

            if(previousStatus != Status.Aiming && status == Status.Aiming)
            {
                // Rotation is refused within half the start shop's width plus 2 cells of the start
                // cell.
                if (Vector2.Distance(Statics.mainChar.PosLevel.PointToVec2(), Level.Instance.StartCell.RealPosInLevel.PointToVec2())
                    <= (int)(StartShopPos.StartPos.Size.X * 0.5f) + 2)
                {
                    AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error);
                    WarningTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
                    status = Status.None;
                    return;
                }
                // The arrow starts at zero width at the horizontal centre and faces the
                // character's current direction.
                scaleX = 0;
                destRect.Width = 0;
                destRect.X = MaximinusGame.Draw2D.ScreenSizePoint.X / 2;
                sens = Statics.mainChar.VeloSens;
            }
            
        }

        protected override void OnProjectileLaunch()
        {
            base.OnProjectileLaunch();
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.WorldRotating);
            LaunchTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
            // -1 when sens is true, 1 otherwise.
            SensRotationInverse = sens ? -1 : 1;
            Level.Instance.ChangeGravity(sens);
        }

        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            AimAndShootLogic();

            // With no travel, the shot ends as soon as it begins, making the rotation a one-time
            // action per release.
            if(status == Status.Shooting || status == Status.AfterProjectileStopped)
                status = Status.None;

            // Stick X beyond 0.2 sets the side, and a sound plays only when the side actually
            // changes.
            if (status == Status.Aiming && Math.Abs(Statics.input.CurrentDirectionAllSticks.X) > 0.2)
            {
                bool before = sens;
                sens = Statics.input.CurrentDirectionAllSticks.X > 0;
                if(sens != before)
                    AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
            }

            if (Transition.Transition > 0)
            {
                // Steps scaleX by 0.1 per frame toward ±1; from 0 it takes about ten frames. The
                // clamp stops it at ±1, and the width is recentred each step.
                if (!(sens && scaleX == 1) && !(!sens && scaleX == -1))
                {
                    scaleX += 0.1f * (sens ? 1 : -1);
                    scaleX = MathHelper.Clamp(scaleX, -1, 1);

                    destRect.Width = (int)(TexRender1.Width * Math.Abs(scaleX));
                    destRect.X = MaximinusGame.Draw2D.ScreenSizePoint.X / 2 - destRect.Width / 2;
                }

                // A negative scaleX mirrors the arrow horizontally, so it points the other way.
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, destRect, TexRender1, Color.White * Transition.Transition, 
                    0, Vector2.Zero, scaleX < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
            }
        }
    }
}
