/*
 * Builds a LevelData from an XNA content stream and reports progress through a static ratio. The
 * stream holds seven Int32 values (number, start X and Y, end X and Y, size X and Y), then six
 * bytes per cell: base type, solid type and four liquid bytes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BoulderDataTypes
{
    public class LevelReader : ContentTypeReader<LevelData>
    {
        /// <summary>
        /// Static, so every read shares it; it restarts at 0 on each Read.
        /// </summary>
        public static float LoadRatio;

        protected override LevelData Read(
            ContentReader input, LevelData existingInstance)
        {
            LoadRatio = 0.0f;
            LevelData levelData = new LevelData(
                input.ReadInt32(),
                new Point(input.ReadInt32(), input.ReadInt32()),
                new Point(input.ReadInt32(), input.ReadInt32()),
                new Point(input.ReadInt32(), input.ReadInt32()));

            // For a 10×5 grid this is 1/200 = 0.005, added once per liquid byte, so the ratio ends
            // near 1.
            float incRatio = 1.0f / ((
                levelData.dataSize.X * 
                levelData.dataSize.Y * 
                (DataTypes.SubCellDivision * DataTypes.SubCellDivision)));

            for (int i = 0; i < levelData.dataSize.X; ++i)
                for (int j = 0; j < levelData.dataSize.Y; ++j)
                {
                    BaseType baseType = (BaseType)input.ReadByte();
                    SolidType solidType = (SolidType)input.ReadByte();
                    LiquidType[,] liquidTypes = 
                        new LiquidType[DataTypes.SubCellDivision, DataTypes.SubCellDivision];
                    for(int k = 0; k < DataTypes.SubCellDivision; ++k)
                        for (int l = 0; l < DataTypes.SubCellDivision; ++l)
                        {
                            liquidTypes[k, l] = (LiquidType)input.ReadByte();
                            LoadRatio += incRatio;
                        }

                    levelData.CellsInfo[i, j] = new CellInfo(
                        baseType, solidType, liquidTypes);
                }

            return levelData;
        }
    }
}
