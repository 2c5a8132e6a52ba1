/*
 * Checks that level files load through MonoGame's content pipeline into LevelData, and that
 * cloning a level's cells makes a deep copy. One test reads a built level from the output Content
 * folder. Another writes a tiny XNB file by hand, whose header names the LevelReader type, so the
 * pipeline hands the payload to that reader. The third builds a level in memory. Every load goes
 * through a fresh ContentManager.
 */
using System;
using System.IO;
using BoulderDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace RedTieMiner.Tests
{
	public class LevelDataTests
	{
		/// <summary>
		/// A new ContentManager per call keeps MonoGame's per-manager asset cache from returning an
		/// asset loaded by another test, and the root can point at any directory, including a
		/// temporary one.
		/// </summary>
		static LevelData Load(string dir, string name)
		{
			return new ContentManager(new GameServiceContainer(), dir).Load<LevelData>(name);
		}

		[Fact]
		public void ReadsAGameLevel()
		{
			LevelData level = Load(Path.Combine(AppContext.BaseDirectory, "Content", "Levels"), "L00");
			Assert.Equal(0, level.number);
			Assert.Equal(new Point(12, 8), level.startPos);
			Assert.Equal(new Point(52, 37), level.endPos);
			Assert.Equal(new Point(60, 60), level.dataSize);
			Assert.Equal(BaseType.Soil, level.CellsInfo[30, 58].BaseType);
			// Index 59 is the last index of the 60-wide grid, so this checks the unbreakable
			// border right next to the soil cell above.
			Assert.Equal(BaseType.Unbreakable, level.CellsInfo[30, 59].BaseType);
			Assert.Equal(BaseType.Unbreakable, level.CellsInfo[0, 0].BaseType);
			Assert.Equal(SolidType.Boulder, level.CellsInfo[23, 9].SolidType);
			Assert.Equal(LiquidType.Water, level.CellsInfo[30, 26].LiquidTypes[1, 1]);
			Assert.Equal(LiquidType.Lava, level.CellsInfo[42, 21].LiquidTypes[0, 0]);
			Assert.Equal(BaseType.Gold, level.CellsInfo[37, 8].BaseType);
		}

		[Fact]
		public void ReadsLittleEndianColumnByColumnAndCountsTheLoadRatio()
		{
			string dir = Directory.CreateTempSubdirectory().FullName;
			try
			{
				MemoryStream output = new MemoryStream();
				BinaryWriter xnb = new BinaryWriter(output);
				// XNB header: four magic bytes ending in the platform letter, format version 5,
				// flags 0 for no compression, then a size placeholder that is patched below.
				xnb.Write("XNBd".ToCharArray());
				xnb.Write((byte)5);
				xnb.Write((byte)0);
				xnb.Write(0);
				// One type reader, given by its assembly-qualified name with reader version 0,
				// then no shared resources, then the asset's reader index 1, which is 1-based.
				xnb.Write7BitEncodedInt(1);
				xnb.Write("BoulderDataTypes.LevelReader, BoulderDataTypeLoader");
				xnb.Write(0);
				xnb.Write7BitEncodedInt(0);
				xnb.Write7BitEncodedInt(1);
				// Level number, start x and y, end x and y, width and height, as little-endian
				// Int32s; 258 has two nonzero bytes, so reading it in the wrong byte order would
				// not give 258.
				foreach (int value in new[] { 258, 1, 0, 0, 2, 2, 3 })
				{
					xnb.Write(value);
				}
				// Six cells of six bytes each: a base-type byte equal to the cell's own index, a
				// solid byte that alternates 0 and 1, then four liquid bytes.
				for (int cell = 0; cell < 6; cell++)
				{
					xnb.Write(new byte[] { (byte)cell, (byte)(cell % 2), 0, 1, 2, 3 });
				}
				// The total length is known only now; the size field follows the four magic bytes
				// and the version and flags bytes.
				xnb.Seek(6, SeekOrigin.Begin);
				xnb.Write((int)output.Length);
				File.WriteAllBytes(Path.Combine(dir, "T.xnb"), output.ToArray());
				LevelData level = Load(dir, "T");
				Assert.Equal(258, level.number);
				Assert.Equal(new Point(1, 0), level.startPos);
				Assert.Equal(new Point(0, 2), level.endPos);
				Assert.Equal(new Point(2, 3), level.dataSize);
				// With cells stored column by column over a height of 3, CellsInfo[x, y] is cell x
				// * 3 + y: [0,1] is cell 1, [1,1] is cell 4 with solid byte 0, and [1,0] is cell 3
				// with solid byte 1.
				Assert.Equal(BaseType.Soil, level.CellsInfo[0, 1].BaseType);
				Assert.Equal(BaseType.Diam1, level.CellsInfo[1, 1].BaseType);
				Assert.Equal(SolidType.None, level.CellsInfo[1, 1].SolidType);
				Assert.Equal(SolidType.Boulder, level.CellsInfo[1, 0].SolidType);
				// Liquid bytes 0, 1, 2, 3 fill [0,0], [0,1], [1,0], [1,1] in that order.
				Assert.Equal(new[,] { { LiquidType.None, LiquidType.Water }, { LiquidType.Lava, LiquidType.Acid } }, level.CellsInfo[1, 2].LiquidTypes);
				// LoadRatio is static and must reach 1 once every cell has been read; it is
				// compared to four decimal places.
				Assert.Equal(1f, LevelReader.LoadRatio, 4);
			}
			finally
			{
				// Runs even when an assertion throws, so the temporary directory is removed either
				// way.
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void CloneCopiesTheCellsAndTheirLiquids()
		{
			LevelData level = new LevelData(0, Point.Zero, Point.Zero, new Point(1, 1));
			level.CellsInfo[0, 0] = new CellInfo(BaseType.Gold, SolidType.Boulder, LiquidType.Water);
			CellInfo[,] clone = level.Clone;
			// Clone must return a new outer array, and the write to the clone's liquid array below
			// shows that each cell's liquid array is copied rather than shared.
			Assert.NotSame(level.CellsInfo, clone);
			Assert.Equal(BaseType.Gold, clone[0, 0].BaseType);
			Assert.Equal(SolidType.Boulder, clone[0, 0].SolidType);
			Assert.Equal(level.CellsInfo[0, 0].LiquidTypes, clone[0, 0].LiquidTypes);
			clone[0, 0].LiquidTypes[0, 0] = LiquidType.Lava;
			Assert.Equal(LiquidType.Water, level.CellsInfo[0, 0].LiquidTypes[0, 0]);
		}
	}
}
