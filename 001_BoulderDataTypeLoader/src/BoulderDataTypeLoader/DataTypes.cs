/*
 * Enums for what a cell can hold, each starting at None = 0, plus two size constants.
 */
namespace BoulderDataTypes
{
    public enum SolidType
    {
        None,
        Boulder,
    }
    public enum LiquidType
    {
        None,
        Water,
        Lava,
        Acid,
    }
    public enum BaseType
    {
        None,
        Soil,
        Unbreakable,
        Gold,
        Diam1,
        Diam2,
        Diam3,
        Diam4,
        Coal,
        Elevator,
    }

    public class DataTypes
    {
        public const int CellSize = 40;

        /// <summary>
        /// Liquid sub-cells per axis, so 4 per cell.
        /// </summary>
        public const int SubCellDivision = 2;
    }
}
