/*
 * Grapplin draws a belt, an aiming rope, the fired rope and the hook. Once the hook stops, it
 * pulls the character along the rope. While aiming, it places projectileScreenPos at the tip of
 * the aiming rope, so the base class launches the hook from there. Once the hook is out, the rope
 * length and angle are measured from the character's centre each frame. The rope is released when
 * it grows longer than half the rope texture width, or when the hook's cell can take a solid
 * again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder {
    class Grapplin : AimAndReleaseTool {

        /// <summary>
        /// The aiming rope is drawn 40 pixels long, and its tip is where the hook starts.
        /// </summary>
        const int aimingDisplayLength = 40;
        readonly Rectangle ropeAimingRectangle, beltRectangle;
        float lengthRope;
        double directionRope;

        /// <summary>
        /// Moves drawing and rope measurements from the character's position down 8 units to its
        /// centre.
        /// </summary>
        readonly Vector2 OffsetToCharCenter = Vector2.UnitY * 8;

        protected override void OnProjectileLaunch() { AudioBoulder.PlaySFX(AudioBoulder.SFXID.GrapplinLaunch); base.OnLaunch();}
        protected override void OnProjectileStopped() { AudioBoulder.PlaySFX(AudioBoulder.SFXID.GrapplinStop); base.OnProjectileStopped();}

        public override Vector2 PullForce
        {
            get
            {
                // The pull acts only after the hook has stopped. For a rope 50 long the factor is
                // 0.75 × clampRatio(0.5) × 0.875, so longer ropes pull harder.
                return Statics.mainChar.Alive && status == Status.AfterProjectileStopped
                       ? MyMath.VectorNormFromAngleRad(directionRope) * 0.75f * Utils.clampRatio(lengthRope / 100) * 0.875f
                       : Vector2.Zero;
            }
        }

        /// <summary>
        /// The hook travels 20 units per frame, with no reload time and no shot cost.
        /// </summary>
        public Grapplin(string description, int price)
            : base(ID.Grapplin, Textures.Sheet.SourceRectangle("GrapplinInGame"), Textures.Sheet.SourceRectangle("Rope"), 20, true, description, price, 0, 0)
        {
            // Takes an 80-pixel-wide slice from the middle of the rope texture. For example, with
            // a 200-pixel rope texture, X moves by 100 - 40 = 60.
            ropeAimingRectangle = TexRender2;
            ropeAimingRectangle.Width = aimingDisplayLength * 2;
            ropeAimingRectangle.X += TexRender2.Width / 2 - aimingDisplayLength;
            beltRectangle = Textures.Sheet.SourceRectangle("GrapplinBelt");
        }

        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            // This offset is applied before the base call, so the aiming logic and all later
            // drawing use the centre point.
            noOffsetPos += OffsetToCharCenter;
            base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);

            // This overrides the aim-only visibility set by the base logic, so the grapplin stays
            // drawn in every state except None.
            Transition.Shown = status != Status.None;
            if (Transition.Transition > 0)
            {
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset
                                                                              - new Vector2(beltRectangle.Width / 2, beltRectangle.Height / 2),
                                                      beltRectangle, Color.White * Transition.Transition);
                

                if(status == Status.Aiming)
                {
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset,
                                                          ropeAimingRectangle, Color.White * Transition.Transition * Transition.Transition,
                                                          directionRadians, Vector2.UnitY * origin2.Y + Vector2.UnitX * aimingDisplayLength,
                                                          1, SpriteEffects.None, 0);

                    // The tip of the aiming rope becomes the launch point when the button is
                    // released.
                    projectileScreenPos = noOffsetPos + cheatOffset + MyMath.VectorNormFromAngleRad(directionRadians) * aimingDisplayLength;
                }

                if(status != Status.Aiming)
                {
                    lengthRope = Vector2.Distance(Statics.mainChar.Position + OffsetToCharCenter, projectileWorldPos);
                    directionRope = MyMath.AngleRadFromVectorNorm(Vector2.Normalize(projectileWorldPos - (Statics.mainChar.Position + OffsetToCharCenter)));

                    // A rope longer than half the texture width could not be drawn from the slice,
                    // so the grapplin lets go.
                    if (lengthRope > TexRender2.Width/2)
                        status = Status.None;


                    // Cuts a slice twice the rope length from the texture's centre and rotates it
                    // about its centre, which is placed at the character.
                    Rectangle src = TexRender2;
                    src.Width = (int)(2 * lengthRope);
                    src.X += TexRender2.Width / 2 - (int)lengthRope;

                    MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset, 
                        src, Color.White * Transition.Transition * Transition.Transition, (float)directionRope,
                        Vector2.UnitY * origin2.Y + Vector2.UnitX * (int)lengthRope, 1, SpriteEffects.None, 0);
                }

                // The hook lets go if the cell it holds can take a solid again.
                if(status == Status.AfterProjectileStopped && cellOccupiedByProjectile.CanReceiveNewSolid)
                    status = Status.None;

                // The hook sprite is turned by an extra π/4 on top of the aim angle.
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, projectileScreenPos, TexRender1,
                                                      Color.White * Transition.Transition * Transition.Transition,
                                                      directionRadians + (float)Math.PI / 4, origin1, 1, SpriteEffects.None, 0);
            }
        }
    }
}
