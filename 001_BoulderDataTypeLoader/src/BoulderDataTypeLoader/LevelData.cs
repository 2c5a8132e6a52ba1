/*
 * Holds one loaded level: its number, start and end points, grid size, and a dataSize.X by
 * dataSize.Y grid of CellInfo. It also offers a deep copy of that grid.
 */
using Microsoft.Xna.Framework;

namespace BoulderDataTypes
{
    public class LevelData
    {
        public readonly int number;
        public readonly Point startPos;
        public readonly Point endPos;
        public readonly Point dataSize;
        public CellInfo[,] CellsInfo;

        public LevelData(int number, Point startPos, Point endPos, Point dataSize)
        {
            this.number = number;
            this.startPos = startPos;
            this.endPos = endPos;
            this.dataSize = dataSize;

            CellsInfo = new CellInfo[dataSize.X, dataSize.Y];
        }

        public CellInfo[,] Clone
        {
            get
            {
                // Each cell gets a fresh liquid array through LiquidTypesClone, so changes to the
                // copy leave CellsInfo untouched; an unfilled cell would throw here.
                CellInfo[,] temp = new CellInfo[dataSize.X, dataSize.Y];
                for (int i = 0; i < dataSize.X; ++i)
                    for (int j = 0; j < dataSize.Y; ++j)
                        temp[i, j] = new CellInfo(
                            CellsInfo[i, j].BaseType,
                            CellsInfo[i, j].SolidType,
                            CellsInfo[i, j].LiquidTypesClone);
                return temp;
            }
        }
    }
}
