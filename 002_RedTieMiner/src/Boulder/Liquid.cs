/*
 * Liquid quarters of water, lava or acid, each a DynamicItem drawn with TexLiquid and tinted with
 * its type's base colour, varied per item through Utils.ColorVariationOf.
 */
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;

namespace Boulder
{
    public class Liquid : DynamicItem
    {
        /// <summary>
        /// Types without a case, such as None, get Transparent.
        /// </summary>
        public static Color BaseColor(LiquidType type)
        {
            switch (type)
            {
                case LiquidType.Water: return new Color(12, 85, 255);
                case LiquidType.Lava: return new Color(255, 0, 0);
                case LiquidType.Acid: return new Color(100, 255, 100);
            }

            return Color.Transparent;
        }

        public Liquid(Cell MyParentCell, Point posInLevel, Point subIndex, LiquidType type)
            : base(MyParentCell, TexLiquid, posInLevel, type, subIndex, Utils.ColorVariationOf(BaseColor(type), Vector3.One * 0.15f))
        {
        }
    }
}
