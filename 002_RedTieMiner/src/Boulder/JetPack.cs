/*
 * Draws the jetpack's thrust flame and switches its looped thrust sound on while the secondary
 * action is held and rateOfFire allows a shot. Each frame that happens, one shot is spent.
 * PullForce separately gives an upward unit force every other frame under the same input, as long
 * as rateOfFire reports that it can shoot when called with false. It also requires the vertical
 * speed to be above -3.6.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Maximinus;

namespace Boulder {
    class JetPack : Tool {

        Animation2DPlayer thrustPlayer;
        public JetPack(string description, int price, float reloadTime, float ratioNeededByShot)
            : base(ID.JetPack, Textures.Sheet.SourceRectangle("JetPackInGame"), Rectangle.Empty, false, description, price, reloadTime, ratioNeededByShot, true)
        {
            // The flame animation runs at about 30 frames per second.
            thrustPlayer.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexTools + "JetPackThrust").Layers, 0.0333f));
        }

        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
        {
            if (!Statics.mainChar.Alive)
            {
                // A dead character silences the thrust loop and draws nothing.
                AudioBoulder.SFXloopStatuses[(int)(AudioBoulder.SFXLOOPID.JetPackThrust)] = false;
                return;
            }

            base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);

            if (Statics.mainChar.WantedActivateBis && rateOfFire.CanShoot(true))
            {
                rateOfFire.Shoot();

                // The flame is drawn 16 pixels below and 16 pixels behind the character, facing
                // its VeloSens, and rotated 5π/4.
                thrustPlayer.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch,
                                  CameraBoulder.Instance.WorldToScreenPos(Statics.mainChar.Position + Statics.mainChar.CheatOffsetPosition) + Vector2.UnitY * 16 + Vector2.UnitX * 16 * (Statics.mainChar.VeloSens ? -1 : 1),
                                  1, (float)Math.PI * 5 / 4, SpriteEffects.None, 0, Color.White);

                AudioBoulder.SFXloopStatuses[(int)(AudioBoulder.SFXLOOPID.JetPackThrust)] = true;
            }
            else
                AudioBoulder.SFXloopStatuses[(int)(AudioBoulder.SFXLOOPID.JetPackThrust)] = false;           
        }


        public override Vector2 PullForce
        {
            get
            {
                // The force points toward negative Y, so requiring VelocityY above -3.6 stops the
                // push once the speed reaches -3.6 in that direction.
                return Statics.mainChar.Alive && Statics.mainChar.WantedActivateBis
                    && Statics.mainChar.VelocityY > -3.6000001f && MaximinusGame.CurrentFrame % 2 == 0 //Toutes les 1/60 * 2 seconds
                    && rateOfFire.CanShoot(false)
                       ? Vector2.UnitY * -1
                       : Vector2.Zero;
            }
        }



    }
}
