/*
 * RPG fires a missile from 10 units above the character. The shared aiming logic moves it 12 units
 * per frame, and it is mirrored by the persistent ProjectileRPG entity. The missile explodes when
 * it enters a cell that cannot receive a solid, or when the entity's ignition timer finishes. The
 * explosion flags the cells within ExplosionRadius, calls Level.ExplosionAt, ends the entity and
 * returns status to None. ActualDraw draws the aiming missile, the launcher and the arrow.
 * DrawPersistentItem draws the flying missile and muzzle fire, and it also runs the projectile
 * logic while the tool itself is faded out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder {
    class RPG : AimAndReleaseTool {

        /// <summary>
        /// The radius is measured in level cells and is used both for the cell scan and for the
        /// level explosion.
        /// </summary>
        public static float ExplosionRadius = 2.8f;
        readonly Rectangle MissileWhileAiming;

        public static double LastExplosionTime = 0;
        /// <summary>
        /// Progress from 0 to 1 over the half-second after the last explosion.
        /// </summary>
        public static float LastExplosionRatio { get { return Timer.Ratio(MaximinusGame.gameTime, LastExplosionTime, 0.5); } }
        /// <summary>
        /// Static, so the previous explosion's cells keep their IsInRangeOfRPGExplosion flag until
        /// the next explosion clears them.
        /// </summary>
        public static List<Cell> cellsInRangeOfExplosion = new List<Cell>();

        readonly Vector2 offset = Vector2.UnitY * -10;

        /// <summary>
        /// Where the muzzle fire is drawn, fixed at the moment of launch.
        /// </summary>
        Vector2 LastFirePos;

        Animation2DPlayer projectileAnimationPlayer, arrowAnimPlayer, fireAnimPlayer;
        Animation2D projectileAnimation, fireAnim;

        public RPG(string description, int price, float reloadTime, float ratioNeededByShot)
            : base(ID.RPG, Rectangle.Empty, Rectangle.Empty, 12, false, description, price, reloadTime, ratioNeededByShot)
        {
            projectileAnimation = new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexTools + "RPGInGame").Layers, 0.0333f);
            arrowAnimPlayer.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexTools + "AimArrow").Layers, 0.0333f));
            fireAnim = new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexTools + "RPGFire").Layers, 0.045f, false);

            projectileAnimationPlayer.ReplayAnimation(projectileAnimation);
            // Resetting this at construction puts the last explosion well in the past.
            LastExplosionTime = -100;

            MissileWhileAiming = Textures.Sheet.SourceRectangle("MissileWhileAiming");

        }

        /// <summary>
        /// Blocks the secondary action while a missile is in flight.
        /// </summary>
        public override bool InhibitActivateBis { get { return PersistentEntities.ProjectileRPG.Alive; } }

        protected override void OnProjectileLaunch()
        {
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.RPGLaunch);
            base.OnProjectileLaunch();
            // This replaces the world position that the base Activate derived from the screen. The
            // missile now starts three quarters of an icon width ahead of the launcher, along the
            // aim.
            projectileWorldPos = Statics.mainChar.Position + Statics.mainChar.CheatOffsetPosition + offset + MyMath.VectorNormFromAngleRad(directionRadians) * iconRect.Width * 0.75f;
            fireAnimPlayer.ReplayAnimation(fireAnim);
            PersistentEntities.ProjectileRPG.Start(projectileWorldPos);
            LastFirePos = Statics.mainChar.Position + Statics.mainChar.CheatOffsetPosition + offset;
        }

        protected override void OnProjectileStopped()
        {
            base.OnProjectileStopped();

            // Clears the previous explosion's flags before collecting the new cells.
            foreach (Cell c in cellsInRangeOfExplosion)
                c.IsInRangeOfRPGExplosion = false;
            cellsInRangeOfExplosion.Clear();

            Point posInLevel = CameraBoulder.Instance.WorldPosToLevelPos(projectileWorldPos);
            // Scans the square around the impact cell, and ExplosionTest picks the cells inside.
            // For example, at (10,5) with radius 2.8, i runs from 8 to 12 and j from 3 to 7.
            for (int i = posInLevel.X - (int)ExplosionRadius; i <= posInLevel.X + ExplosionRadius; ++i)
                for (int j = posInLevel.Y - (int)ExplosionRadius; j <= posInLevel.Y + ExplosionRadius; ++j)
                    if (Level.ExplosionTest(i, j, posInLevel, ExplosionRadius))
                        cellsInRangeOfExplosion.Add(Level.Instance.GetCell(i, j));
            LastExplosionTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.RPGExplosion);
            Level.Instance.ExplosionAt(projectileWorldPos, ExplosionRadius, 10.200001f, cellsInRangeOfExplosion, true);

            // The entity's position is synced to the impact point before it is ended.
            PersistentEntities.ProjectileRPG.Position = projectileWorldPos;
            PersistentEntities.ProjectileRPG.End();
            fireAnimPlayer.PlayAnimation(null);

            // Returning to None here lets the next press start aiming; it also stops the ignition
            // check below from detonating twice.
            status = Status.None;
        }

        public override void DrawPersistentItem()
        {
            // This runs only when the transition is hidden, because otherwise ActualDraw already
            // runs the logic, and it must not run twice in one frame.
            if (Transition.Transition == 0)
                AimAndShootLogic();

            if (PersistentEntities.ProjectileRPG.IgnitedTimer.IsFinished(MaximinusGame.gameTime))
            {
                // A finished ignition timer detonates the missile at its current position while
                // status is not None; the return skips drawing for this frame.
                if (status != Status.None)
                {
                    OnProjectileStopped();
                    return;
                }
            }
            else
            {
                // An animation speed of 0 freezes the missile while gameplay is paused.
                projectileAnimationPlayer.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch,
                                               CameraBoulder.Instance.WorldToScreenPos(projectileWorldPos), Statics.UpdateGameplay ? 1 : 0,
                                               directionRadians - (float)Math.PI / 4, SpriteEffects.None, 0, Color.White);

                //Juste l'animation du feu
                if (!fireAnimPlayer.IsFinished)
                {
                    // Flips the fire when the aim angle, reduced to the range -π to π, points
                    // within π/2 of zero.
                    bool needFlip = Math.Abs(((double)directionRadians).AngleRadInPiRange()) < Math.PI / 2;
                    fireAnimPlayer.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch,
                                                   CameraBoulder.Instance.WorldToScreenPos(LastFirePos), Statics.UpdateGameplay ? 1 : 0,
                                                   (float)Math.PI + directionRadians, needFlip ? SpriteEffects.FlipVertically : SpriteEffects.None, 0, Color.White);
                }
            }
        }

        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);

            // This overrides the base visibility: the launcher shows while aiming or while the
            // muzzle fire plays, and only if the character is alive and gameplay is updating.
            Transition.Shown = Statics.mainChar.Alive && Statics.UpdateGameplay && (status == Status.Aiming || (fireAnimPlayer.Animation != null && !fireAnimPlayer.IsFinished));
            if (Transition.Transition > 0)
            {
                bool needFlip = Math.Abs(((double)directionRadians).AngleRadInPiRange()) < Math.PI / 2;

                if (status == Status.Aiming)
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset + offset,
                                                          MissileWhileAiming, Color.White * Transition.Transition,
                                                          (float)Math.PI / 4 * (needFlip ? -1 : 1) + directionRadians, new Vector2(MissileWhileAiming.Width / 2, MissileWhileAiming.Height / 2),
                                                          1, needFlip ? SpriteEffects.None : SpriteEffects.FlipVertically, 0);
                    
                // The launcher is drawn pointing backward (π plus the aim) and flipped to match
                // the side it faces.
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset + offset,
                                                      iconRect, Color.White * Transition.Transition,
                                                      (float)Math.PI + directionRadians, Vector2.One * iconRect.Width / 2,
                                                      1, needFlip ? SpriteEffects.FlipVertically : SpriteEffects.None, 0);

                // The arrow sits past the launcher, one icon width plus its own origin away, along
                // the aim.
                arrowAnimPlayer.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch,
                                     noOffsetPos + cheatOffset + offset + MyMath.VectorNormFromAngleRad(directionRadians) * (iconRect.Width + arrowAnimPlayer.Origin.X),
                                     Statics.UpdateGameplay ? 1 : 0, directionRadians, SpriteEffects.None, 0, Color.White * Transition.Transition * 0.75f);
            }
        }
    }
}
