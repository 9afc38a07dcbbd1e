/*
 * Runs the gfx_convert_con tool as a child process under Mono and checks both its console text and
 * the files it writes. Run starts an executable and returns its standard output, and Dir gives
 * each test a folder of its own. ArgbImage and IndexedImage write the input pictures that the
 * expected bytes are traced from. Each test converts one picture with -s, -o and -f, then compares
 * the out.dat.* and out.pal.* files. UcoreAssemblerConsoleTests reuses Run for another executable.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace xcore_tests
{
    public class GfxConvertConTests
    {
        /// <summary>
        /// Starts the executable from the test output folder through mono, with its path quoted,
        /// and returns what it wrote to standard output; standard error is not redirected, so text
        /// sent there is not in the result.
        /// </summary>
        public static string Run(string exe, string args, string workDir = null)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workDir ?? Path.GetTempPath(),
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                // The output is read to the end before WaitForExit, because waiting first could
                // block once the tool fills the pipe buffer.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        static string Convert(string args) { return Run("gfx_convert_con.exe", args); }

        static string Hex(string file) { return BitConverter.ToString(File.ReadAllBytes(file)).Replace("-", ""); }

        /// <summary>
        /// A fresh GUID-named folder per call keeps theory rows from reading each other's out
        /// files.
        /// </summary>
        static string Dir() { var d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        /// <summary>
        /// Eight pixels in ARGB, one for each pixel of an 8 x 1 row; entry 3 is half-transparent
        /// white and entry 4 is fully transparent black, so the formats show how they treat alpha.
        /// </summary>
        static readonly uint[] Argb = { 0xFFFF0000, 0xFF00FF00, 0xFF0000FF, 0x80FFFFFF, 0x00000000, 0xFF808080, 0xFF123456, 0xFFFFFFFF };

        static string ArgbImage(string dir)
        {
            string file = Path.Combine(dir, "argb.png");
            using (var bmp = new Bitmap(8, 1, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < 8; x++)
                    bmp.SetPixel(x, 0, Color.FromArgb((int)Argb[x]));
                bmp.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>An indexed BMP of width x height grey pixels whose pixel (x, y) has index (x + width y) mod used.</summary>
        static string IndexedImage(string dir, int bits, int used, int width = 16, int height = 16)
        {
            // Rows are padded to a multiple of 4 bytes; for example, width 3 at 8 bits gives (3 +
            // 3) & ~3 = 4 bytes per row.
            int colors = 1 << bits, rowBytes = (width * bits / 8 + 3) & ~3;
            var data = new MemoryStream();
            var w = new BinaryWriter(data);
            // The 14-byte file header holds the signature, the total size, a reserved field and
            // the pixel offset, which lies after the 54 header bytes and the colors*4 palette
            // bytes.
            w.Write((ushort)0x4D42); w.Write(54 + colors * 4 + rowBytes * height); w.Write(0); w.Write(54 + colors * 4);
            // The 40-byte info header sets a positive height, one plane, no compression, and every
            // colour as used.
            w.Write(40); w.Write(width); w.Write(height); w.Write((ushort)1); w.Write((ushort)bits); w.Write(0); w.Write(rowBytes * height); w.Write(0); w.Write(0); w.Write(colors); w.Write(0);
            // Grey ramp from black to white: 16 colours step by 255/15 = 17 per channel and 256
            // colours step by 1, so the last entry is 0xFFFFFF in both cases.
            for (int c = 0; c < colors; c++)
                w.Write(c * (255 / (colors - 1)) * 0x010101);
            // A positive-height BMP stores the bottom row first, so writing y from height-1 down
            // to 0 makes y = 0 the top row.
            for (int y = height - 1; y >= 0; y--)
            {
                // At 8 bits each byte is one index modulo used; at 4 bits each byte holds pixel x
                // in the high nibble and x+1 in the low nibble, modulo 16 whatever used is.
                for (int x = 0; x < width; x += 8 / bits)
                    w.Write(bits == 8 ? (byte)((x + width * y) % used) : (byte)(((x + width * y) % 16) << 4 | ((x + 1 + width * y) % 16)));
                for (int pad = width * bits / 8; pad < rowBytes; pad++)
                    w.Write((byte)0);
            }
            string file = Path.Combine(dir, "indexed" + bits + ".bmp");
            File.WriteAllBytes(file, data.ToArray());
            return file;
        }

        [Fact]
        public void NoArgumentsPrintsUsage()
        {
            Assert.StartsWith("Usage: gfx_convert_con.exe -s sourceFile -o destFile -f format", Convert(""));
        }

        /// <summary>
        /// Opaque red 0xFFFF0000 packs to F800 in 5R6G5B, FC00 in 1A5R5G5B and FF00 in 4X4R4G4B,
        /// and to DF00 in 1A3C4R4G4B, where D = 1101 is the alpha bit followed by -c 5 as 101; the
        /// half-transparent white keeps its alpha nibble as 8FFF.
        /// </summary>
        [Theory]
        [InlineData("Linear_32_8X8R8G8B", "FFFF0000FF00FF00FF0000FF80FFFFFF00000000FF808080FF123456FFFFFFFF")]
        [InlineData("Linear_16_4X4R4G4B", "FF00F0F0F00F8FFF0000F888F135FFFF")]
        [InlineData("Linear_16_1A3C4R4G4B -c 5", "DF00D0F0D00FDFFF5000D888D135DFFF")]
        [InlineData("Linear_16_1A5R5G5B", "FC0083E0801FFFFF0000C21088CAFFFF")]
        [InlineData("Linear_16_5R6G5B", "F80007E0001FFFFF0000841011AAFFFF")]
        [InlineData("Linear_1", "E7")]
        public void DirectColourFormatsPackEachPixel(string format, string expected)
        {
            string dir = Dir();
            string output = Convert("-s " + ArgbImage(dir) + " -o " + Path.Combine(dir, "out") + " -f " + format);
            Assert.EndsWith("finish successfully\n", output);
            Assert.Equal(expected, Hex(Path.Combine(dir, "out.dat.raw")));
            // Direct-colour formats write no palette file.
            Assert.False(File.Exists(Path.Combine(dir, "out.pal.raw")));
        }

        /// <summary>
        /// Each row gives the format, the source bits per pixel, the number of distinct source
        /// indices, and the tile edge (0 for linear output).
        /// </summary>
        [Theory]
        [InlineData("Linear_8", 8, 256, 0)]
        [InlineData("Linear_4", 8, 16, 0)]
        [InlineData("Tile_8x8x8", 8, 256, 8)]
        [InlineData("Tile_16x16x8", 8, 256, 16)]
        [InlineData("Tile_8x8x4", 4, 16, 8)]
        [InlineData("Tile_16x16x4", 4, 16, 16)]
        public void IndexedFormatsWriteTilesAndPalette(string format, int bits, int used, int tile)
        {
            string dir = Dir();
            string output = Convert("-s " + IndexedImage(dir, bits, used) + " -o " + Path.Combine(dir, "out") + " -f " + format);
            Assert.EndsWith("finish successfully\n", output);

            // the pixel indices in output order: tile by tile, row by row inside a tile
            var order = tile == 0 ? Enumerable.Range(0, 256)
                : from ty in Enumerable.Range(0, 16 / tile) from tx in Enumerable.Range(0, 16 / tile)
                  from y in Enumerable.Range(0, tile) from x in Enumerable.Range(0, tile)
                  select (ty * tile + y) * 16 + tx * tile + x;
            // For Tile_8x8x8, output byte 8 is source pixel 16 (x 0, y 1), because the first
            // tile's second row starts there.
            var indices = order.Select(i => i % used).ToArray();
            // Linear_4 and the x4 tile formats pack two indices per byte with the first in the
            // high nibble, so 256 pixels give 128 bytes.
            bool nibbles = format.EndsWith("x4") || format == "Linear_4";
            var expected = nibbles ? Enumerable.Range(0, 128).Select(i => (byte)((indices[2 * i] & 15) << 4 | (indices[2 * i + 1] & 15))) : indices.Select(i => (byte)i);
            Assert.Equal(expected.ToArray(), File.ReadAllBytes(Path.Combine(dir, "out.dat.raw")));

            // palette: red nibble, then green and blue nibbles, per colour
            var pal = File.ReadAllBytes(Path.Combine(dir, "out.pal.raw"));
            // The palette has two bytes per source colour; the Linear_4 row reads an 8-bit source
            // and therefore still expects 512 bytes.
            Assert.Equal(2 << bits, pal.Length);
            Assert.Equal(new byte[] { 0x0F, 0xFF }, pal.Skip(2 * ((1 << bits) - 1)).ToArray());
            Assert.Equal(new byte[] { 0x00, 0x00 }, pal.Take(2).ToArray());
        }

        [Fact]
        public void OutputTypesFollowWidthLengthAndOpcode()
        {
            string dir = Dir(), image = ArgbImage(dir), o = Path.Combine(dir, "out");
            // -fl 20 pads the 16 data bytes to 20, so at -bw 16 the MIF has DEPTH 10 and addresses
            // 8 and 9 hold 0000.
            Convert("-s " + image + " -o " + o + " -f Linear_16_5R6G5B -w MIF -bw 16 -fl 20");
            Assert.StartsWith("WIDTH=16;\nDEPTH=10;\nADDRESS_RADIX=UNS;\nDATA_RADIX=HEX;\nCONTENT BEGIN\n    00000000 : F800;\n", File.ReadAllText(o + ".dat.mif"));
            Assert.EndsWith("    00000009 : 0000;\nEND;\n", File.ReadAllText(o + ".dat.mif"));

            Convert("-s " + image + " -o " + o + " -f Linear_1 -w ASM -bw 8 -ao dc");
            Assert.Equal("\t\t; bit width=8 length = 1\n    dc    $E7  ;at 00000000\n", File.ReadAllText(o + ".dat.asm"));

            // At -bw 32 the same 20 bytes become five words, and the last of them is padding.
            Convert("-s " + image + " -o " + o + " -f Linear_16_5R6G5B -w C -bw 32 -fl 20");
            Assert.Equal("data = {0xF80007E0,\n0x001FFFFF,0x00008410,0x11AAFFFF,0x00000000}\n", File.ReadAllText(o + ".dat.c"));

            // Without -w the output is raw; -fl 4 pads the single byte E7 with three zeros.
            Convert("-s " + image + " -o " + o + " -f Linear_1 -fl 4");
            Assert.Equal("E7000000", Hex(o + ".dat.raw"));
        }

        /// <summary>
        /// Only the start of the output is compared, so rows whose message goes on with the bad
        /// value or a system error give just the prefix.
        /// </summary>
        [Theory]
        [InlineData("-s a.png -o out -f Linear_1 -bw", "error: no data width after -bw\n")]
        [InlineData("-s a.png -o out -f Linear_1 -bw x", "error: invalid data width (")]
        [InlineData("-s a.png -o out -f Linear_1 -fl", "error: no length after -fl\n")]
        [InlineData("-s a.png -o out -f Linear_1 -c -1", "error: invalid value (")]
        [InlineData("-s a.png -o out -f Linear_1 -w", "error: no type -w\n")]
        [InlineData("-s a.png -o out -f", "error: no format after -f\n")]
        [InlineData("-o out -f Linear_1 -s", "error: no source file after -s\n")]
        [InlineData("-s a.png -f Linear_1 -o", "error: no destination file after -o\n")]
        [InlineData("-s a.png -f Linear_1", "error: no destination file!\n")]
        [InlineData("-o out -f Linear_1", "error: no source file!\n")]
        [InlineData("-s a.png -o out", "error: no format!\n")]
        [InlineData("-s a.png -o out -f linear_8", "error: unknown format!\n")]
        [InlineData("-s a.png -o out -f Linear_1 -w HEX", "error: unknown output type!\n")]
        [InlineData("-s missing.png -o out -f Linear_1", "error: ")]
        public void ErrorsAreReported(string args, string message)
        {
            Assert.StartsWith(message, Convert(args));
        }

        [Fact]
        public void UsageLinesAndIndexRangeCheck()
        {
            Assert.Contains("default is 32)\n               -fl", Convert(""));
            string dir = Dir();
            // The 8-bit source uses 17 indices, so index 16 cannot fit the 4 bits of Linear_4 and
            // the tool reports it.
            Assert.Contains("color index (16 out of range (16)", Convert("-s " + IndexedImage(dir, 8, 17) + " -o " + Path.Combine(dir, "out") + " -f Linear_4"));
        }

        [Fact]
        public void PaddedRowsAndAnOddPixelCount()
        {
            // 3 x 3 pixels: each row is padded to 4 bytes, and 9 pixels fill 4.5 bytes at 4 bits
            string dir = Dir(), image = IndexedImage(dir, 8, 16, 3, 3), o = Path.Combine(dir, "out");
            // At 8 bits the padding byte of each row is dropped, which leaves the nine indices 0
            // to 8.
            Convert("-s " + image + " -o " + o + " -f Linear_8");
            Assert.Equal("000102030405060708", Hex(o + ".dat.raw"));
            Assert.EndsWith("finish successfully\n", Convert("-s " + image + " -o " + o + " -f Linear_4"));
            // Nine nibbles fill four and a half bytes, so the last byte gets a zero low nibble.
            Assert.Equal("0123456780", Hex(o + ".dat.raw"));
        }

        [Fact]
        public void IndexedFormatFromDirectColourImageIsNotCompatible()
        {
            string dir = Dir();
            // A direct-colour PNG has no palette, so the tool refuses a tiled indexed format for
            // it.
            Assert.Contains("Input and Outputformat is not compatible", Convert("-s " + ArgbImage(dir) + " -o " + Path.Combine(dir, "out") + " -f Tile_8x8x8"));
        }
    }
}
