/*
 * Places a single dynamite stick one cell ahead of the character. It lets the stick's animation
 * run where it was dropped, then triggers a level explosion over cells selected at launch.
 * OnLaunch fixes the affected cells and flags them. DrawPersistentItem draws the stick, and the
 * end of its animation ends the entity, resets the tool and calls Level.ExplosionAt with that
 * list.
 */
using System.Collections.Generic;
using Maximinus;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    class Dynamite : ToolAnimated
    {
        /// <summary>
        /// The truncated integer 5 bounds the scan, so cells from -5 to +5 around the stick (an
        /// 11×11 square) are tested.
        /// </summary>
        public const float ExplosionRadiusInCells = 5.5f;
        /// <summary>
        /// Shared list refilled on each launch and passed to the explosion when it goes off.
        /// </summary>
        public static List<Cell> CellsInRangeOfExplosion = new List<Cell>();
        /// <summary>
        /// Frame count times the 0.2 s frame time.
        /// </summary>
        public static float AnimationTime; // Time for anim to run out on its own from its start 

        public Dynamite(string description, int price) : base(Tool.ID.TNT, new Animation2D(MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "TNTInGame").Layers,
            0.2f, false), true, false, false, description, price, 0, 0, false)
        {
            AnimationTime = Anim.Layers.Length * Anim.FrameTime;
        }

        public override void OnLaunch()
        {
            // Cleared at once so the tool never stays launched; the Alive check below limits it to
            // one stick at a time.
            IsCurrentlyLaunched = false;
            if (!PersistentEntities.TNT.Alive)
            {
                base.OnLaunch();
                // One cell size ahead in the facing direction, with the position rounded.
                PersistentEntities.TNT.Start((Statics.mainChar.Position +
                    Vector2.UnitX * BoulderDataTypes.DataTypes.CellSize * (Statics.mainChar.VeloSens ? 1 : -1)).RoundFloatPos());
                Point pTnt = CameraBoulder.Instance.WorldPosToLevelPos(PersistentEntities.TNT.Position);
                CellsInRangeOfExplosion.Clear();
                for (int x = pTnt.X - (int)ExplosionRadiusInCells; x <= pTnt.X + ExplosionRadiusInCells; ++x)
                    for (int y = pTnt.Y - (int)ExplosionRadiusInCells; y <= pTnt.Y + ExplosionRadiusInCells; ++y)
                        if (Level.ExplosionTest(x, y, pTnt, ExplosionRadiusInCells))
                        {
                            Cell pCell = Level.Instance.GetCell(x, y);
                            // Cells are flagged at placement time, before the explosion happens.
                            pCell.IsInRangeOfTntExplosion = true;
                            CellsInRangeOfExplosion.Add(pCell);
                        }
            }
        }

        /// <summary>
        /// Drawing on the character is suppressed; the stick appears only through
        /// DrawPersistentItem.
        /// </summary>
        public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset) { } // Nop, not the way we want this to be

        public override void DrawPersistentItem()
        {
            // Same place no matter what
            base.ActualDraw(CameraBoulder.Instance.WorldToScreenPos(PersistentEntities.TNT.Position), true, Character.MainState.Run, Vector2.Zero);
            if (AnimPlayer.IsFinished)
            {
                // The entity ends before Reset, whose TNT branch checks TNT.Alive to decide
                // whether to hide the detonator.
                PersistentEntities.TNT.End();
                PersistentEntities.TntExplosionFrame = MaximinusGame.CurrentFrame;
                Reset();
                AudioBoulder.PlaySFX(AudioBoulder.SFXID.TNTExplosion);
                Level.Instance.ExplosionAt(PersistentEntities.TNT.Position, ExplosionRadiusInCells, 200f,
                    CellsInRangeOfExplosion, false);
            }
        }
    }
}
