/*
 * A fixed palette of XNA colors, one static read-only field per terrain, liquid, marker or ore
 * name. The byte constructors give full opacity, and Water and Lava use the framework's Blue
 * (0,0,255) and Red (255,0,0).
 */
using Microsoft.Xna.Framework;

namespace BoulderDataTypes
{
    public class ColorCode
    {
        public static readonly Color Soil = new Color(127, 51, 0);
        public static readonly Color Unbreakable = new Color(255, 255, 255);
        public static readonly Color Rock = new Color(0, 0, 0);
        public static readonly Color Water = Color.Blue;
        public static readonly Color Lava = Color.Red;
        public static readonly Color Acid = new Color(76, 255, 0);
        /// <summary>
        /// Differs from Lava's red only in the red channel, 127 against 255.
        /// </summary>
        public static readonly Color StartPos = new Color(127, 0, 0);
        public static readonly Color EndPos = new Color(255, 0, 220);
        public static readonly Color Gold = new Color(255, 216, 0);
        public static readonly Color Diam1 = new Color(32, 168, 152);
        public static readonly Color Diam2 = new Color(248, 96, 104);
        public static readonly Color Diam3 = new Color(0, 255, 10);
        public static readonly Color Diam4 = new Color(60, 188, 252);
        public static readonly Color Coal = new Color(67, 67, 67);
    }
}
