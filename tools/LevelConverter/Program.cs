/*
 * Converts a level image into an XNB content file. Each pixel of the RGBA-decoded image becomes
 * one cell record in a memory buffer, and the start and end marker pixels are kept as points. An
 * XNB header, the level number, those points, the image size and then the cell buffer follow.
 */
using System;
using System.IO;
using BoulderDataTypes;
using Microsoft.Xna.Framework;
using StbImageSharp;

namespace LevelConverter
{
	public class Program
	{
		/// <summary>
		/// Maps each palette colour to its cell contents, matched by exact RGBA equality.
		/// </summary>
		static readonly (Color Color, BaseType Base, SolidType Solid, LiquidType Liquid)[] Codes =
		{
			(ColorCode.Soil, BaseType.Soil, SolidType.None, LiquidType.None),
			(ColorCode.Unbreakable, BaseType.Unbreakable, SolidType.None, LiquidType.None),
			(ColorCode.Rock, BaseType.None, SolidType.Boulder, LiquidType.None),
			(ColorCode.Water, BaseType.None, SolidType.None, LiquidType.Water),
			(ColorCode.Lava, BaseType.None, SolidType.None, LiquidType.Lava),
			(ColorCode.Acid, BaseType.None, SolidType.None, LiquidType.Acid),
			(ColorCode.Gold, BaseType.Gold, SolidType.None, LiquidType.None),
			(ColorCode.Diam1, BaseType.Diam1, SolidType.None, LiquidType.None),
			(ColorCode.Diam2, BaseType.Diam2, SolidType.None, LiquidType.None),
			(ColorCode.Diam3, BaseType.Diam3, SolidType.None, LiquidType.None),
			(ColorCode.Diam4, BaseType.Diam4, SolidType.None, LiquidType.None),
			(ColorCode.Coal, BaseType.Coal, SolidType.None, LiquidType.None),
		};

		public static void Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.WriteLine("usage: LevelConverter <level.png> <number> <level.xnb>");
				return;
			}
			ImageResult image;
			using (FileStream file = File.OpenRead(args[0]))
				image = ImageResult.FromStream(file, ColorComponents.RedGreenBlueAlpha);
			Point start = Point.Zero, end = Point.Zero;
			MemoryStream data = new MemoryStream();
			BinaryWriter cells = new BinaryWriter(data);
			// x is the outer loop, so cells are written column by column.
			for (int x = 0; x < image.Width; x++)
				for (int y = 0; y < image.Height; y++)
				{
					// Four bytes per pixel, rows first: at width 10, pixel (3,2) starts at
					// (2*10+3)*4 = 92.
					int i = (y * image.Width + x) * 4;
					Color color = new Color(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
					// With several matches the last in scan order wins; with none the point stays
					// (0,0).
					if (color == ColorCode.StartPos)
						start = new Point(x, y);
					if (color == ColorCode.EndPos)
						end = new Point(x, y);
					// An unmatched colour yields the default tuple, so zeros are written.
					var code = Array.Find(Codes, c => c.Color == color);
					cells.Write((byte)code.Base);
					cells.Write((byte)code.Solid);
					// Every sub-cell gets the same liquid.
					for (int k = 0; k < DataTypes.SubCellDivision * DataTypes.SubCellDivision; k++)
						cells.Write((byte)code.Liquid);
				}

			MemoryStream output = new MemoryStream();
			BinaryWriter xnb = new BinaryWriter(output);
			xnb.Write("XNBd".ToCharArray());
			xnb.Write((byte)5);
			xnb.Write((byte)0);
			// Placeholder for the total file size, patched at the end.
			xnb.Write(0);
			xnb.Write7BitEncodedInt(1);
			xnb.Write("BoulderDataTypes.LevelReader, BoulderDataTypeLoader");
			xnb.Write(0);
			xnb.Write7BitEncodedInt(0);
			xnb.Write7BitEncodedInt(1);
			foreach (int value in new[] { int.Parse(args[1]), start.X, start.Y, end.X, end.Y, image.Width, image.Height })
				xnb.Write(value);
			xnb.Write(data.ToArray());
			// Offset 6 follows the four magic characters and two single bytes.
			xnb.Seek(6, SeekOrigin.Begin);
			xnb.Write((int)output.Length);
			File.WriteAllBytes(args[2], output.ToArray());
		}
	}
}
