/*
 * Builds alpha masks from two sprites and stamps them into the level grid around the level's start
 * and end cells, giving each covered cell an unbreakable or empty replacement. LoadContent must
 * run once to create both instances. Reset must then bind them to the current level's cells before
 * InsertStartAndEndPosIntoLevel runs, because insertion reads Cell. Each instance remembers the
 * cells it touched, so the next insert restores them first. In the intro, only the end mask is
 * stamped, and fixed elevator tracks are linked before the miners and special items are reset.
 */
using System;
using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    public class StartShopPos
    {
        public static StartShopPos StartPos;
        public static StartShopPos EndPos;

        public static readonly Point OffsetDoor = new Point(-1, 6);
        public static readonly Point OffsetChar = new Point(-6, 5);

        public Texture2D Tex;
        bool[,] Data;
        public Point Size;

        /// <summary>
        /// Holds the cells overwritten by the last insert; InsertPosIntoLevel restores and clears
        /// them before stamping again.
        /// </summary>
        List<Cell> CellsFromPreviousInsert;
        Cell Cell;

        public static void LoadContent()
        {
            // A second call throws, so both instances are created only once.
            if (StartPos != null) { throw new Exception("only one instance supported"); }
            StartPos = new StartShopPos("startPos", false);
            // The end texture is disposed once its mask is read; only Data and Size stay usable
            // for EndPos.
            EndPos = new StartShopPos("endPos", true);
        }

        public static void Reset()
        {
            StartPos.Cell = Level.Instance.StartCell;
            EndPos.Cell = Level.Instance.EndCell;
        }

        public StartShopPos(string filename, bool dispose)
        {
            Tex = MaximinusGame.ContentManager.Load<Texture2D>(Statics.Paths.Sprites + filename);
            Data = new bool[Tex.Width, Tex.Height];

            Color[] data = new Color[Tex.Width * Tex.Height];
            Tex.GetData(data);

            for (int x = 0; x < Tex.Width; x++)
                for (int y = 0; y < Tex.Height; y++)
                {
                    // GetData fills pixels row by row; with width 10, pixel (3,2) is index 23.
                    int i = y * Tex.Width + x;
                    // Any nonzero alpha marks the mask as solid there.
                    Data[x, y] = data[i].A != 0;
                }

            Size = new Point(Tex.Width, Tex.Height);

            if (dispose)
            {
                Tex.Dispose();
            }

            CellsFromPreviousInsert = new List<Cell>();
            Cell = null;
        }

        bool IsStartPosCell(int levelX, int levelY,out Cell startCell){
            startCell = null;
            // Maps level coordinates into mask coordinates centred on Cell; with size 9 and Cell
            // at (20,30), level (16,30) gives mask (0,4).
            Point p = new Point(levelX - Cell.RealPosInLevel.X + Size.X / 2, levelY - Cell.RealPosInLevel.Y + Size.Y / 2);
            if (p.X >= 0 && p.Y >= 0 && p.X < Size.X && p.Y < Size.Y)
            {
                // The replacement keeps the level coordinates; opaque mask pixels become
                // unbreakable, transparent ones empty, with no solid or liquid.
                startCell = new Cell(levelX, levelY, new BoulderDataTypes.CellInfo(Data[p.X, p.Y]?BoulderDataTypes.BaseType.Unbreakable:BoulderDataTypes.BaseType.None, BoulderDataTypes.SolidType.None, BoulderDataTypes.LiquidType.None));
                return true;
            }
            return false;
        }

        public static void InsertStartAndEndPosIntoLevel(bool isAfterLevelLoad){
            if (Level.IsIntro)
            {
                EndPos.InsertPosIntoLevel(isAfterLevelLoad);
                // Lays a vertical elevator track in column 16 from row 25 to row 95; the two end
                // cells link in one direction only.
                Level.Instance.GetCell(16, 25).BaseType = BoulderDataTypes.BaseType.Elevator;
                Level.Instance.GetCell(16, 25).ElevatorCellNext = Level.Instance.GetCell(16, 26);
                for (int y = 26; y <= 94; y++)
                {
                    Cell c = Level.Instance.GetCell(16, y);
                    c.BaseType = BoulderDataTypes.BaseType.Elevator;
                    c.ElevatorCellPrevious = Level.Instance.GetCell(16, y - 1);
                    c.ElevatorCellNext = Level.Instance.GetCell(16, y + 1);
                }
                Level.Instance.GetCell(16, 95).BaseType = BoulderDataTypes.BaseType.Elevator;
                Level.Instance.GetCell(16, 95).ElevatorCellPrevious = Level.Instance.GetCell(16, 94);

                // Lays a horizontal track along row 98 from column 32 to the final platform
                // column, again with one-sided ends.
                Level.Instance.GetCell(32, 98).BaseType = BoulderDataTypes.BaseType.Elevator;
                Level.Instance.GetCell(32, 98).ElevatorCellNext = Level.Instance.GetCell(33, 98);
                for (int x = 33; x < 99 + Intro.OffsetFinalPlatformX; x++)
                {
                    Cell c = Level.Instance.GetCell(x, 98);
                    c.BaseType = BoulderDataTypes.BaseType.Elevator;
                    c.ElevatorCellPrevious = Level.Instance.GetCell(x - 1, 98);
                    c.ElevatorCellNext = Level.Instance.GetCell(x + 1, 98);
                }
                Level.Instance.GetCell(99 + Intro.OffsetFinalPlatformX, 98).BaseType = BoulderDataTypes.BaseType.Elevator;
                Level.Instance.GetCell(99 + Intro.OffsetFinalPlatformX, 98).ElevatorCellPrevious = Level.Instance.GetCell(99 + Intro.OffsetFinalPlatformX - 1, 98);

                foreach(Character c in Intro.IntroMiners){
                    c.ResetIntroMiner();
                }
                SpecialItem.Reset();
            }
            else
            {
                StartPos.InsertPosIntoLevel(isAfterLevelLoad);
                EndPos.InsertPosIntoLevel(isAfterLevelLoad);
                SpecialItem.Reset();
            }
        }

        public void InsertPosIntoLevel(bool isAfterLevelLoad)
        {
            foreach (Cell cell in CellsFromPreviousInsert)
            {
                cell.ResetStartPosCell(null);
            }
            CellsFromPreviousInsert.Clear();

            // The inclusive bounds span Size/2 on each side; for an even size of 8 this visits 9
            // cells, and the last one falls outside the mask.
            for (int levelX = Cell.RealPosInLevel.X - Size.X / 2; levelX <= Cell.RealPosInLevel.X + Size.X / 2; levelX++)
            {
                for (int levelY = Cell.RealPosInLevel.Y - Size.Y / 2; levelY <= Cell.RealPosInLevel.Y + Size.Y / 2; levelY++)
                {
                    Cell c = Level.Instance.GetCell(levelX, levelY);
                    CellsFromPreviousInsert.Add(c);
                    Cell startPosCell;
                    if (IsStartPosCell(levelX, levelY, out startPosCell))
                    {
                        c.ResetStartPosCell(startPosCell);
                    }
                    else if (isAfterLevelLoad)
                    {
                        // Cells inside the footprint but outside the mask are only reset after a
                        // level load; otherwise they keep their state.
                        c.ResetStartPosCell(null);
                    }
                }
            }
        }

    }
}
