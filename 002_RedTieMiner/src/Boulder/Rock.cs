/*
 * A boulder: a whole-cell solid that uses the shared falling and sliding logic, draws one of 16
 * rolling frames that advance while it moves, and is dimmed when its cell holds liquid.
 */
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;

namespace Boulder
{
    public class Rock : DynamicItem
    {
        /// <summary>
        /// The first Rock constructed loads the frames once, from sheet entries rock01 to rock16.
        /// </summary>
        private static bool init = false;
        private int frameIndex;
        private static Rectangle[] SrcRects = new Rectangle[16];

        private static void Init()
        {
            init = true;
            for (int i = 0; i < SrcRects.Length; i++)
                SrcRects[i] = Textures.Sheet.SourceRectangle("rock" + (i + 1).ToString("00"));
        }

        public Rock(Cell MyParentCell, Point posInLevel)
            : base(MyParentCell, TexLiquid, posInLevel, SolidType.Boulder, new Color(50, 50, 50))
        {
            if (!init) Init();
            frameIndex = Utils.Random.Next(0, SrcRects.Length - 1);
        }

        public override void Update()
        {
            // Dimming turns on when more than one quarter of the cell holds liquid; the transition
            // advances only until it reaches 0 or 1.
            AboveLiquid.Shown = (MyParentCell.NbLiquids > 1);

            if ((AboveLiquid.Shown && AboveLiquid.Transition < 1) || (!AboveLiquid.Shown && AboveLiquid.Transition > 0))
                AboveLiquid.Update(MaximinusGame.gameTime);

            base.Update();
        }



        public override void Draw()
        {
            // Advances on two of every three frames while the rock moves or on the frame a fall
            // ends, wrapping back to frame 0 after the last one.
            if (Statics.UpdateGameplay && MaximinusGame.CurrentFrame % 3 != 0 &&
                (offset != Point.Zero || lastFrameOfMovement))
            {
                frameIndex++;
                frameIndex = Utils.Modulo(frameIndex, SrcRects.Length);
            }

            Draw(SrcRects[frameIndex]);
        }

        /// <summary>
        /// The cell's world rectangle shifted by the current animation offset, so it follows the
        /// rock as drawn.
        /// </summary>
        public override Rectangle OutlineWorldCoord
        {
            get
            {
                var originalPos = Utils.Vec2ToPoint(CameraBoulder.Instance.LevelPosToWorldPos(PosInLevel));
                Rectangle baseRect = new Rectangle(originalPos.X, originalPos.Y, DataTypes.CellSize, DataTypes.CellSize);

                baseRect.X += offset.X;
                baseRect.Y += offset.Y;

                return baseRect;
            }
        }
    }
}
