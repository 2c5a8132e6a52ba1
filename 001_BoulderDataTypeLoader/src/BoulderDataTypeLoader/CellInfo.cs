/*
 * A value describing one grid cell: a base type, a solid type and a 2×2 grid of liquid types, one
 * per sub-cell, plus a getter that hands out a copy of that grid.
 */
namespace BoulderDataTypes
{
    public struct CellInfo
    {
        public readonly BaseType BaseType;
        public readonly SolidType SolidType;
        /// <summary>
        /// readonly fixes only the reference; the elements stay writable, and the array may be
        /// shared with a caller.
        /// </summary>
        public readonly LiquidType[,] LiquidTypes;
		
		public CellInfo(BaseType BaseType, SolidType SolidType, LiquidType LiquidType)
        {
            this.BaseType = BaseType;
            this.SolidType = SolidType;
            LiquidTypes = new LiquidType[2, 2];
            for (int i = 0; i < 2; ++i)
                for (int j = 0; j < 2; ++j)
                    LiquidTypes[i, j] = LiquidType;
        }
        /// <summary>
        /// Keeps the given array itself rather than copying it.
        /// </summary>
        public CellInfo(BaseType BaseType, SolidType SolidType, LiquidType[,] LiquidTypes)
        {
            this.BaseType = BaseType;
            this.SolidType = SolidType;
            this.LiquidTypes = LiquidTypes;
        }

        public LiquidType[,] LiquidTypesClone
        {
            get
            {
                LiquidType[,] temp = new LiquidType[2, 2];
                for (int i = 0; i < 2; ++i)
                    for (int j = 0; j < 2; ++j)
                        temp[i, j] = LiquidTypes[i, j];
                return temp;
            }
        }
        
    }
}
