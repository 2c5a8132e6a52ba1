/*
 * Draws a resizable framed box from one texture region, with lines of text spaced vertically and
 * optional icons spaced horizontally inside it. Four pieces are cut from the region: the top-left
 * block trimmed to the inside size plus one border, the right border strip, the bottom border
 * strip and the bottom-right corner. Setting InsideSize recomputes these cuts, so static
 * LoadContent must run before any box is built. Update moves the centre from its start position to
 * its final position by the transition ratio, and Draw places the pieces and contents around that
 * centre.
 */
using System;
using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    public class UIBoxBoulder : ObjDrawUpdateWithTransition
    {

        /// <summary>
        /// Largest inside size per ID: the texture region minus a border on each side.
        /// </summary>
        static Point[] MaxInsideSizes = new Point[2];
        /// <summary>
        /// Border thickness in pixels per ID, indexed like SrcRects.
        /// </summary>
        static readonly int[] Borders = new int[] {9, 9};
        static Rectangle[] SrcRects = new Rectangle[2];
        public Vector2 screenCenterPos, screenCenterPosStartAnim;
        private Vector2 actualCenterPos;
        private List<LineOfText> linesOfText;
        private Texture2D texture;
        /// <summary>
        /// Source rectangles drawn from texture, spread evenly across the inside width.
        /// </summary>
        public List<Rectangle> TextureListHorizontal;
        /// <summary>
        /// Added after the animated centre, so it shifts the box without affecting the animation.
        /// </summary>
        public Vector2 Offset;

        private Rectangle[] srcRects = new Rectangle[4];
        private readonly ID Id;
        private Point insideSize;
        private readonly Texture2D sheet;
        private readonly CenterMode centerMode;

        public Vector2 ActualCenterPos { get { return actualCenterPos + Offset; } }
        /// <summary>
        /// Setting this recomputes the cut rectangles and throws if the size exceeds the texture's
        /// maximum.
        /// </summary>
        public Point InsideSize { get { return insideSize; } set {insideSize = value; UpdateRectangles();}}

        public static void LoadContent()
        {
            SrcRects[0] = Textures.Sheet.SourceRectangle("UIBox");
            // A 9-pixel border on each side, so a 120-pixel-wide region allows an inside width of
            // at most 102.
            MaxInsideSizes[0] = new Point(SrcRects[0].Width - 2 * Borders[0], SrcRects[0].Height - 2 * Borders[0]);
            SrcRects[1] = Textures.Sheet2.SourceRectangle("UIBoxOpaque1");
            MaxInsideSizes[1] = new Point(SrcRects[1].Width - 2 * Borders[1], SrcRects[1].Height - 2 * Borders[1]);
        }

        public UIBoxBoulder(ID Id, Point insideSizeParameter, Point centerPos, CenterMode centerMode)
            : this(Id, insideSizeParameter, centerPos, centerPos, centerMode, true, false, 0.4f) { }

        /// Centermode = Center
        public UIBoxBoulder(ID Id, Point insideSizeParameter, Point centerPosFinal, Point centerPosStartAnim, bool useAutoUpdate, bool useAutoDraw, float transitionTime)
            : this(Id, insideSizeParameter, centerPosFinal, centerPosStartAnim, CenterMode.Center, useAutoUpdate, useAutoDraw, transitionTime) { }

        /// Centermode = Center, centerPosFinal = centerPosStartAnim
        public UIBoxBoulder(ID Id, Point insideSizeParameter, Point centerPosFinal, bool useAutoUpdate, bool useAutoDraw, float transitionTime)
            : this(Id, insideSizeParameter, centerPosFinal, centerPosFinal, CenterMode.Center, useAutoUpdate, useAutoDraw, transitionTime) { }

        /// <summary>
        /// InsideSize is set before Update runs, and centerMode is assigned before it too, because
        /// Update reads both.
        /// </summary>
        private UIBoxBoulder(ID Id, Point insideSizeParameter, Point centerPosFinal, Point centerPosStartAnim, CenterMode centerMode, bool useAutoUpdate, bool useAutoDraw, float transitionTime) : base(transitionTime, false, useAutoUpdate, useAutoDraw)
        {
            this.Id = Id;
            screenCenterPos = centerPosFinal.PointToVec2();
            screenCenterPosStartAnim = centerPosStartAnim.PointToVec2();
            InsideSize = insideSizeParameter;
            // actualCenterPos needs to be calculated at least once before being drawn for the first time
            // Calling Update will set actualCenterPos
            this.sheet = Id == ID.Transparent1 ? Textures.Sheet.Texture : Textures.Sheet2.Texture;
            this.linesOfText = new List<LineOfText>();
            this.centerMode = centerMode;
            // Computes actualCenterPos once so a first Draw before any external Update has a valid
            // position.
            Update(MaximinusGame.gameTime);
            this.texture = null;
            this.TextureListHorizontal = new List<Rectangle>();
            this.Offset = Vector2.Zero;
        }

        private void UpdateRectangles()
        {
            if (this.insideSize.X > MaxInsideSizes[(int)Id].X || this.insideSize.Y > MaxInsideSizes[(int)Id].Y)
                throw new Exception("UIBox not big enough for requested size " + this.insideSize);
            this.srcRects[0] = SrcRects[(int)Id]; // Center normal radius
            // Inside size plus one border keeps the top and left edges of the texture. With inside
            // 100×40 and border 9, this piece is 109×49.
            this.srcRects[0].Width = insideSize.X + Borders[(int)Id];
            this.srcRects[0].Height = insideSize.Y + Borders[(int)Id];
            this.srcRects[1] = srcRects[0];	 // Right smaller radius
            // The right piece is taken from the region's right edge and shares the block's height,
            // so the inside width can shrink without distorting the border.
            this.srcRects[1].X = SrcRects[(int)Id].X + SrcRects[(int)Id].Width - Borders[(int)Id];
            this.srcRects[1].Width = Borders[(int)Id];
            this.srcRects[2] = srcRects[0];   // Top, bottom : Much smaller
            // The bottom piece is taken from the region's bottom edge and shares the block's
            // width.
            this.srcRects[2].Y = SrcRects[(int)Id].Y + SrcRects[(int)Id].Height - Borders[(int)Id];
            this.srcRects[2].Height = Borders[(int)Id];
            this.srcRects[3] = srcRects[1];   // Bottom right corner : super small
            // The corner combines the right strip's X with the bottom strip's Y.
            this.srcRects[3].Y = srcRects[2].Y;
            this.srcRects[3].Height = Borders[(int)Id];
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The position moves linearly from the start centre to the final centre as the
            // transition goes from 0 to 1.
            actualCenterPos = Utils.LerpVector2(screenCenterPosStartAnim, screenCenterPos, Transition);
            switch (centerMode)
            {
                case CenterMode.Left:
                    // In Left mode the given X is the inside area's left edge: X 100 with inside
                    // width 200 puts the centre at 200. Right mode mirrors this.
                    actualCenterPos.X += insideSize.X / 2;
                    break;
                case CenterMode.Right:
                    actualCenterPos.X -= insideSize.X / 2;
                    break;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (Transition == 0)
                return;

            Color color = Color.White * Transition;
            Vector2 halfInsideSize = insideSize.PointToVec2() / 2;
            Vector2 shift = Vector2.One * Borders[(int)Id];
            // The block's top-left corner sits half the inside size plus one border before the
            // centre. The right strip starts at centre + halfInsideSize.X, so the total width is
            // the inside width plus two borders.
            MaximinusGame.Draw2D.SpriteBatch.Draw(sheet, ActualCenterPos + (halfInsideSize + shift) * new Vector2(-1, -1),
                srcRects[0], color); // Draw Center
            MaximinusGame.Draw2D.SpriteBatch.Draw(sheet, ActualCenterPos + Vector2.UnitX * halfInsideSize.X - Vector2.UnitY * (halfInsideSize + shift).Y,
                srcRects[1], color); // Draw Right smaller radius
            MaximinusGame.Draw2D.SpriteBatch.Draw(sheet, ActualCenterPos - Vector2.UnitX * (halfInsideSize + shift).X + Vector2.UnitY * halfInsideSize.Y,
                srcRects[2], color); // Draw Top, bottom : Much smaller
            MaximinusGame.Draw2D.SpriteBatch.Draw(sheet, ActualCenterPos + halfInsideSize,
                srcRects[3], color); // Draw Bottom right corner : super small
            int i, c = linesOfText.Count;
            // Line i of c sits at fraction (i+1)/(c+1) of the inside height; two lines in 90
            // pixels land at -15 and +15 from the centre.
            for (i = 0; i < c; ++i)
                linesOfText[i].Draw(ActualCenterPos + Vector2.UnitY * InsideSize.Y * (-0.5f + (i + 1) / (float)(c + 1)), Transition);
            // Icons sit at the centres of n equal slots: for n = 2 and width 100, at -25 and +25.
            // With an empty list the loop below does not run.
            Vector2 curPos = ActualCenterPos + Vector2.UnitX * InsideSize.X * (-0.5f + 1f / (2 * TextureListHorizontal.Count));
            foreach (Rectangle r in TextureListHorizontal)
            {
                MaximinusGame.Draw2D.SpriteBatch.Draw(texture, curPos.RoundFloatPos(), r, color, 0, new Vector2(r.Width / 2, r.Height / 2), 1, SpriteEffects.None, 0f);
                // Each step is the inside width divided by the icon count.
                curPos += Vector2.UnitX * InsideSize.X * 2 / (2 * TextureListHorizontal.Count);
            }
        }

        public void SetText(LineOfText line)
        {
            linesOfText.Clear();
            AddText(line);
        }

        public void AddText(LineOfText line)
        {
            linesOfText.Add(line);
        }

        /// <summary>
        /// Replaces all icons with a single one from tex.
        /// </summary>
        public void SetTexture(Texture2D tex, Rectangle src)
        {
            TextureListHorizontal.Clear();
            this.texture = tex;
            TextureListHorizontal.Add(src);
        }

        public enum ID { Transparent1, Opaque1 }
        public enum CenterMode { Left, Right, Center }
    }
}
