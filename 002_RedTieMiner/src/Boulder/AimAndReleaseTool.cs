/*
 * Implements a press-to-aim, release-to-fire tool as a small state machine on status. Activate
 * moves None to Aiming on a press that rateOfFire allows, moves Aiming to Shooting on release, and
 * returns to None on a later release. AimAndShootLogic, run from ActualDraw while the transition
 * is visible, steers the aim angle and moves the projectile in world space until it enters a cell
 * that cannot receive a new solid. Subclasses share directionRadians and the projectile fields,
 * and react through OnProjectileLaunch and OnProjectileStopped. While aiming, a subclass must keep
 * projectileScreenPos up to date, because release converts it into the launch position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder {

    class AimAndReleaseTool : Tool {

        /// <summary>
        /// Lifecycle of one shot: idle, aim held, projectile travelling, and projectile stopped
        /// until the button is released.
        /// </summary>
        protected enum Status {
            None,
            Aiming,
            Shooting,
            AfterProjectileStopped,
        }

        protected Status status = Status.None;

        /// <summary>
        /// Static, so one launch time is shared by every instance; starting at -100 seconds puts
        /// the last launch well in the past at startup.
        /// </summary>
        static double LaunchTime = -100;
        /// <summary>
        /// Overrides must call this base method to keep the 0.2-second window in InhibitDirection
        /// working.
        /// </summary>
        protected virtual void OnProjectileLaunch() { LaunchTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds; }
        protected virtual void OnProjectileStopped() { }

        protected float directionRadians;
        readonly float Speed;

        protected Vector2 projectileWorldPos, projectileScreenPos;
        protected Cell cellOccupiedByProjectile;

        public AimAndReleaseTool(Tool.ID id, Rectangle TexRender1, Rectangle TexRender2, float speed, bool drawAboveChar, string description, int price, float reloadTime, float ratioNeededByShot, bool isContinuousRatherThanDiscrete = false)
            : base(id, TexRender1, TexRender2, drawAboveChar, description, price, reloadTime, ratioNeededByShot, isContinuousRatherThanDiscrete)
        {
            // Fades in 0.2 seconds; a transition value above zero is what lets ActualDraw run the
            // aiming logic.
            Transition = new ObjDrawUpdateWithTransition(0.2f);
            Speed = speed;
            Reset();
        }

        public override bool InhibitDirection
        {
            get
            {
                // Blocks movement direction while aiming on the ground, and for every tool except
                // the grapplin for 0.2 seconds after any launch.
                return (Statics.mainChar.HasFeetOnTheGround && status == Status.Aiming)
                    || (Id != ID.Grapplin && Timer.Ratio(MaximinusGame.gameTime, LaunchTime, 0.2) < 1);
            }
        }


        /// <summary>
        /// Restores the idle state at once, skipping the fade, and drops any projectile position
        /// and cell.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            status = Status.None;
            Transition.ForceResetWithoutTransition(false);
            directionRadians = 0;
            projectileWorldPos = projectileScreenPos = Vector2.Zero;
            cellOccupiedByProjectile = null;
        }

        public override void Activate(Utils.Input.PressOrRelease pressOrRelease)
        {
            // A press only matters when idle and a release only matters in the other states, so
            // each press and release pair moves one step.
            switch(status)
            {
                case Status.None:
                    if (pressOrRelease == Utils.Input.PressOrRelease.Press && rateOfFire.CanShoot(true))
                    {
                        status = Status.Aiming;
                        OnLaunch();

                        // With no stick input, the grapplin aims at a diagonal (-π/4 or -3π/4) and
                        // other tools aim straight (0 or π), chosen by the character's VeloSens.
                        if (Statics.input.CurrentDirectionAllSticks == Vector2.Zero)
                        {
                            if (Id == ID.Grapplin)
                                directionRadians = Statics.mainChar.VeloSens ? (float)(-Math.PI / 4) : -(float)(3 * Math.PI / 4);
                            else
                                directionRadians = Statics.mainChar.VeloSens ? 0 : (float)Math.PI;
                        }
                        else
                            directionRadians = (float)MyMath.AngleRadFromVectorNorm(Vector2.Normalize(Statics.input.CurrentDirectionAllSticks)) * -1;
                    }
                    break;

                case Status.Aiming:
                    if (pressOrRelease == Utils.Input.PressOrRelease.Release)
                    {
                        // In case of BlockCreator, the rate of fire is controlled inside.
                        //  more precisly, the second rank is cannot be shot during the construction of the first
                        if(Id != ID.BlockCreator)
                            rateOfFire.Shoot();

                        status = Status.Shooting;

                        // The screen point kept up to date during aiming becomes the projectile's
                        // starting world position.
                        projectileWorldPos = CameraBoulder.Instance.ScreenPosToWorldPos(projectileScreenPos);
                        OnProjectileLaunch();
                    }
                    break;

                case Status.Shooting:
                case Status.AfterProjectileStopped:
                    // Releasing after the shot returns to idle, which also ends a stopped
                    // projectile such as a hooked grapplin.
                    if (pressOrRelease == Utils.Input.PressOrRelease.Release)
                        status = Status.None;
                    break;
            }
        }


        /// <summary>
        /// Must run once per frame; the order is steer, then advance, then sync the screen
        /// position.
        /// </summary>
        protected void AimAndShootLogic()
        {
            Transition.Shown = status == Status.Aiming;
            // Moves 12% of the remaining angle each frame toward the stick direction, so the aim
            // turns smoothly rather than snapping.
            if (status == Status.Aiming && Statics.input.CurrentDirectionAllSticks != Vector2.Zero)
                directionRadians = Utils.LerpAngle(directionRadians, (float)MyMath.AngleRadFromVectorNorm(Vector2.Normalize(Statics.input.CurrentDirectionAllSticks)) * -1, 0.12f);

            //MAJ de la direction, le projectile atteint sa position max
            if (status == Status.Shooting && Statics.UpdateGameplay)
            {
                // The cell is checked before each step, so the projectile stops in the first
                // blocking cell it reaches. It moves Speed units per frame, for example 20 for the
                // grapplin, and it stays still while gameplay updates are paused.
                cellOccupiedByProjectile = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(projectileWorldPos));
                if (!cellOccupiedByProjectile.CanReceiveNewSolid)
                {
                    status = Status.AfterProjectileStopped;
                    OnProjectileStopped();
                }
                else
                    projectileWorldPos += MyMath.VectorNormFromAngleRad(directionRadians) * Speed;
            }

            // While aiming, the subclass owns the screen position; at other times it is derived
            // from the world position and rounded to whole pixels.
            if (status != Status.Aiming)
                projectileScreenPos = Drawing2D.RoundFloatPos(CameraBoulder.Instance.WorldToScreenPos(projectileWorldPos));
        }

        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            // When the tool is faded out, the logic stops here; RPG runs it from
            // DrawPersistentItem in that case.
            if (Transition.Transition > 0)   
                AimAndShootLogic();
        }
    }
}
