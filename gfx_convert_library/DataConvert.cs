/*
 * Turns a rectangle of a Bitmap into a packed pixel stream in one of the Outputformats_e layouts
 * and writes it through Save. When the image palette has entries, a 12-bit palette is written too.
 * A caller builds DataConvert with an output base name and a format, optionally sets the write
 * mode, forced length, bit width and code, then calls convert and afterwards store. convert locks
 * the bitmap and walks it tile by tile through converTile and getPixelIndex, filling m_gfx with
 * one uint per pixel and m_pal with the palette. store packs m_gfx by format into a DataStream and
 * hands it to Save, and all progress and debug text goes to the supplied IGFXConvertPrint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using gfx_convert_library.Store;
using gfx_convert_library.converter;


namespace gfx_convert_library
{
    /// <summary>
    /// The names give the packed layout convertGfxData writes; UNKNOWN has no branch in convert,
    /// and convertGfxData throws for it.
    /// </summary>
    public enum Outputformats_e { Linear_32Bit_8X8R8G8B_ColorFormat, Linear_16Bit_4X4R4G4B_ColorFormat, Linear_16Bit_1A3C4R4G4B_ColorFormat, Linear_16Bit_1A5R5G5B_ColorFormat, Linear_16Bit_5R6G5B_ColorFormat, Linear_1BitColor , linear_4BitColor, linear_8BitColor, Tiled_16x16PixelBlock_4BitColor, Tiled_8x8PixelBlock_4BitColor, Tiled_16x16PixelBlock_8BitColor, Tiled_8x8PixelBlock_8BitColor, UNKNOWN };
 
	public class DataConvert : IGFXConvertPrint
	{
		/// <summary>
		/// Base name only; store appends .dat for pixel data and .pal for the palette.
		/// </summary>
		string m_outfileName;
        Outputformats_e m_oFormat;
        IGFXConvertPrint m_printInterface;
        writeMode_t m_writeMode;

        /// <summary>
        /// Passed to Save for the .dat file only; the palette file is always written with 0.
        /// </summary>
        int m_forcedWriteLength = 0;
        int m_writeBitWidth = 0;
        string m_extra = "";

        /// <summary>
        /// One entry per converted pixel in output order: a palette index for indexed formats, or
        /// an 0xAARRGGBB value for direct-color formats.
        /// </summary>
        private List<uint> m_gfx = new List<uint>();
        private List<Color> m_pal = new List<Color>();

        /// <summary>
        /// Only the low three bits are used, and only by Linear_16Bit_1A3C4R4G4B_ColorFormat, which
        /// places them in bits 12-14 of every pixel.
        /// </summary>
        uint m_code = 0;

        /// <summary>
        /// Write mode starts as RAW and forced length and bit width as 0 until the setters change
        /// them; a null extra becomes an empty string before it reaches Save.
        /// </summary>
        public DataConvert(string outfileName, Outputformats_e oFormat, IGFXConvertPrint printInterface,string extra)
        {
            m_outfileName = outfileName;
            m_oFormat = oFormat;
            m_printInterface = printInterface;
            m_forcedWriteLength = 0;
            m_writeMode = writeMode_t.RAW;
            m_code = 0;
            m_extra =  ((extra != null) ? extra : "");
        }
        public uint code
        {
            get
            {
                return m_code;
            }
            set
            {
                m_code = value;
            }
        }
        /// <summary>
        /// Packs m_gfx into bw according to the output format; DataStream writes ushort and uint
        /// values high byte first, so 16-bit pixels come out big-endian.
        /// </summary>
        private void convertGfxData(DataStream bw)
        { 
            // linear_4BitColor is packed two pixels per byte here, although convert read its
            // pixels through an 8-bit lock.
            if(m_oFormat == Outputformats_e.Tiled_16x16PixelBlock_4BitColor || m_oFormat == Outputformats_e.Tiled_8x8PixelBlock_4BitColor || m_oFormat == Outputformats_e.linear_4BitColor)
            {
                //we have to merge two pixels to one byte
                for (int a = 0; a < m_gfx.Count; a += 2)
                {
                    // Two 4-bit indices share one byte, the even-indexed pixel in the high nibble.
                    // Example: indices 3 and 10 give 0x3A. With an odd pixel count the last low
                    // nibble is 0.
                    byte outByte = (byte)((m_gfx[a+0] & 0xf) << 4| (a + 1 < m_gfx.Count ? m_gfx[a + 1] & 0xf : 0));
                    bw.Write(outByte);
                }

            }
            else if(m_oFormat == Outputformats_e.Tiled_16x16PixelBlock_8BitColor || m_oFormat == Outputformats_e.Tiled_8x8PixelBlock_8BitColor || m_oFormat == Outputformats_e.linear_8BitColor)
            {
                //no big deal 8bit => one pixel is one byte
                for(int a =0;a<m_gfx.Count;a++)
                {
                    // The cast keeps only the low byte; converTile has already rejected indices of
                    // 256 or more for these formats.
                    bw.Write((byte)m_gfx[a]);
                }
            }
            else if (m_oFormat == Outputformats_e.Linear_16Bit_4X4R4G4B_ColorFormat)
            {
                //we keep the upper 4 bits of the alpha and of each color channel
                for (int a = 0; a < m_gfx.Count; a ++)
                {
                    uint tPixel = m_gfx[a];
                    //                           BBBBBBBB                 GGGGGGGG               RRRRRRRR               AAAA----
                    ushort outPixel = (ushort)((tPixel & 0x000000f0) >> 4 | (tPixel & 0x0000f000) >> 8 | (tPixel & 0x00f00000) >> 12 | ((tPixel >> 28) << 12));
                    // Example: 0xFF123456 packs to 0xF135, written as 0xF1 then 0x35.
                    bw.Write(outPixel);
                }
            }
            else if (m_oFormat == Outputformats_e.Linear_16Bit_1A3C4R4G4B_ColorFormat)
            {
                //we keep one alpha bit, cut 4 bits from each color channel
                //and put the code into bits 12-14
                for (int a = 0; a < m_gfx.Count; a++)
                {
                    uint tPixel = m_gfx[a];
                    //                           BBBBBBBB                 GGGGGGGG               RRRRRRRR               A-------
                    ushort outPixel = (ushort)((tPixel & 0x000000f0) >> 4 | (tPixel & 0x0000f000) >> 8 | (tPixel & 0x00f00000) >> 12 | ((tPixel >> 31) << 15));

                    // Example: code 9 keeps 9 & 7 = 1 and sets bit 12.
                    outPixel |= (ushort)((m_code & 7) << 12);
                    bw.Write(outPixel);
                }
            }
            else if (m_oFormat == Outputformats_e.Linear_1BitColor)
            {
                // Pixels are gathered in groups of eight, and a byte is written only once a group
                // is full, with the group's first pixel in bit 7.
                uint[] tmp = new uint[8];
                int cnt = 0;
                for (int a = 0; a < m_gfx.Count; a++)
                {
                   tmp[cnt++] = m_gfx[a];
                   if (cnt == 8) //next byte
                   {
                       cnt = 0;
                       byte store = 0;
                       for (int i = 0; i < 8; i++)
                       {
                           // A bit is set only when alpha is exactly 0xFF, and any lower alpha
                           // gives 0. Example: alphas FF,00,FF,FF,00,00,00,FF give 0xB1.
                           bool isTransparent = !(tmp[i] >> 24 == 0xff);
                           printd("" + (isTransparent ? 0 : 1));
                           store |= (byte)(isTransparent ? 0 : (1 << (7 - i)));
                       }
                       printd(String.Format(" -> {0:X}\n", store));
                       bw.Write(store);
                   }
                }
            }
            else if (m_oFormat == Outputformats_e.Linear_16Bit_1A5R5G5B_ColorFormat)
            {
                //we have to cut bit 0-2 of blue, red and green
                for (int a = 0; a < m_gfx.Count; a++)
                {
                    uint tPixel = m_gfx[a];
                    //                           BBBBBBBB                 GGGGGGGG               RRRRRRRR               A-------
                    ushort outPixel = (ushort)((tPixel & 0x000000f8) >> 3 | (tPixel & 0x0000f800) >> 6 | (tPixel & 0x00f80000) >> 9 | ((tPixel >> 31) << 15));

                    // Example: 0xFF123456 gives blue 0x0A, green 0xC0, red 0x800 and alpha 0x8000,
                    // so 0x88CA.
                    bw.Write(outPixel);
                }
            }
            else if (m_oFormat == Outputformats_e.Linear_16Bit_5R6G5B_ColorFormat)
            {
                //we have to cut bit 0-2 of blue, red and bit 0-1 of green
                for (int a = 0; a < m_gfx.Count; a++)
                {
                    uint tPixel = m_gfx[a];
                    //                           BBBBBBBB                 GGGGGGGG               RRRRRRRR
                    ushort outPixel = (ushort)((tPixel & 0x000000f8) >> 3 | (tPixel & 0x0000fc00) >> 5 | (tPixel & 0x00f80000) >> 8 );

                    // Alpha is dropped. Example: 0xFF123456 gives blue 0x0A, green 0x1A0 and red
                    // 0x1000, so 0x11AA.
                    bw.Write(outPixel);
                }
            }
            else if(m_oFormat == Outputformats_e.Linear_32Bit_8X8R8G8B_ColorFormat)
            {
                for (int a = 0; a < m_gfx.Count; a++)
                {
                    // Four bytes per pixel, alpha first, so the ARGB order is kept.
                    bw.Write(m_gfx[a]);
                }
            }
            else throw new Exception("Convert implements no gfx data convertion for this mode\n");
        }
		/// <summary>
		/// Serializes whatever convert last left in m_gfx and m_pal, so it must follow convert;
		/// each call rebuilds both streams from those lists.
		/// </summary>
		public void store()
		{
            DataStream bw = new DataStream();
            
            convertGfxData(bw);

			//write datas
			Save.write(m_outfileName + ".dat", m_writeMode, bw, m_forcedWriteLength,m_writeBitWidth,m_extra);

            //write palette
            if (m_pal.Count != 0)
            {
                DataStream palBw = new DataStream();
                uint prtCnt = 0;
                foreach (var tmpColor in m_pal)
                {
                    // Each channel is cut to four bits. Example: R=255, G=128, B=64 give red 0x0F
                    // and green_blue 0x84.
                    byte red = (byte)(tmpColor.R / 16);
                    byte green_blue = (byte)(((tmpColor.G / 16) << 4) | (tmpColor.B / 16));
                    m_printInterface.printd(String.Format("Color {0:D3} ${1:X2}{2:X2}\n",prtCnt++,red,green_blue));
                    palBw.Write(red);
                    palBw.Write(green_blue);
                }
                Save.write(m_outfileName + ".pal", m_writeMode, palBw, 0,m_writeBitWidth,m_extra);
            }
		}

        /// <summary>
        /// Reads one pixel at row-major position x + y*w, where w is the row length in pixels.
        /// Indexed formats yield the palette index; direct formats yield a uint with blue in bits
        /// 0-7, since GDI+ stores these pixels blue byte first. The bound is w*h, the size of the
        /// whole locked buffer, not the region.
        /// </summary>
        unsafe private uint getPixelIndex(void* data,uint x, uint y, uint w, uint h, PixelFormat pixelFormat)
        {
            byte* byteData = (byte*)data;
            uint returnValue = 0;
            // 4 Bit per index => 4bpp => two indices per byte
            if (pixelFormat == PixelFormat.Format4bppIndexed)
            {
                // w is the row length in pixels including the stride padding, so a row is w/2
                // bytes, and the odd-x pixel shares a byte with its left neighbor. Example: w=16,
                // x=5, y=2 gives byte 18, low nibble.
                uint pos = x / 2 + y * w / 2;
                // Compares against the byte count of the 4bpp buffer, two pixels per byte.
                if (pos >= (w * h / 2)) throw new Exception("getPixelIndex is out of bounds\n");
                returnValue = byteData[pos];
                if ((x & 1) == 0)
                    returnValue >>= 4;
                else
                    returnValue &= 0xf;
            }
            else if (pixelFormat == PixelFormat.Format8bppIndexed)
            {
                // w is the row length including the stride padding, one byte per pixel.
                uint pos = x  + y * w;
                if (pos >= (w * h)) throw new Exception("getPixelIndex is out of bounds\n");
                returnValue = byteData[pos];
            }
            else if (pixelFormat == PixelFormat.Format24bppRgb)
            {
                uint pos = x + y * w;
                if (pos >= (w * h)) throw new Exception("getPixelIndex is out of bounds\n");

                uint pixel = 0;
                pixel |= ((uint)(byteData[pos * 3 + 2])) << 16;
                pixel |= ((uint)(byteData[pos * 3 + 1])) << 8;
                pixel |= ((uint)(byteData[pos * 3 + 0])) << 0;
                returnValue = pixel;
            }
            else if (pixelFormat == PixelFormat.Format32bppArgb)
            {
                uint pos = x + y * w;
                if (pos >= (w * h)) throw new Exception("getPixelIndex is out of bounds\n");
               
                uint pixel = 0;
                // The fourth byte is alpha, which completes the 0xAARRGGBB value the direct-color
                // packers in convertGfxData expect.
                pixel |= ((uint)(byteData[pos * 4 + 3])) << 24;
                pixel |= ((uint)(byteData[pos * 4 + 2])) << 16;
                pixel |= ((uint)(byteData[pos * 4 + 1])) << 8;
                pixel |= ((uint)(byteData[pos * 4 + 0])) << 0;
                returnValue = pixel;
            }
            else throw new Exception("illegal Pixelformat (only 16 or 256 indexed colors supported)\n");
            return returnValue;
        }
        /// <summary>
        /// Clears earlier results, then fills m_gfx and m_pal from the w by h region at (x, y).
        /// Each format sets a tile size, a color limit and the GDI+ format used for the lock.
        /// Linear formats use one tile covering the region, so pixels come out row by row. Tiled
        /// formats emit one tile's pixels row by row, then the next tile to the right, then the
        /// next tile row.
        /// </summary>
        unsafe public void convert(Bitmap image,uint x, uint y, uint w, uint h)
        {
            m_gfx.Clear();
            m_pal.Clear();
            uint tileWidth = 1;
            uint tileHeight = 1;
            uint colorCount = 1;
            PixelFormat iFormat = PixelFormat.Undefined;
            if (m_oFormat == Outputformats_e.Tiled_16x16PixelBlock_4BitColor)
            {
                tileWidth = 16;
                tileHeight = 16;
                // colorCount is the number of colors allowed, used as the upper index limit in
                // converTile.
                colorCount = 16;
                iFormat = PixelFormat.Format4bppIndexed;
            }
            else if (m_oFormat == Outputformats_e.Tiled_8x8PixelBlock_4BitColor)
            {
                tileWidth = 8;
                tileHeight = 8;
                colorCount = 16;
                iFormat = PixelFormat.Format4bppIndexed;
            }
            else if (m_oFormat == Outputformats_e.Tiled_16x16PixelBlock_8BitColor)
            {
                tileWidth = 16;
                tileHeight = 16;
                colorCount = 256;
                iFormat = PixelFormat.Format8bppIndexed;
            }
            else if (m_oFormat == Outputformats_e.Tiled_8x8PixelBlock_8BitColor)
            {
                tileWidth = 8;
                tileHeight = 8;
                colorCount = 256;
                iFormat = PixelFormat.Format8bppIndexed;
            }
            else if (m_oFormat == Outputformats_e.linear_4BitColor)
            {
                //we expect every pixel to be stored as one byte (PixelIndex)
                tileWidth = w;
                tileHeight = h;
                colorCount = 16;
                iFormat = PixelFormat.Format8bppIndexed;
            }
            else if (m_oFormat == Outputformats_e.linear_8BitColor)
            {
                //we expect every pixel to be stored as one byte (PixelIndex)
                tileWidth = w;
                tileHeight = h;
                colorCount = 256;
                iFormat = PixelFormat.Format8bppIndexed;
            }
            else if (m_oFormat == Outputformats_e.Linear_1BitColor ||
                     m_oFormat == Outputformats_e.Linear_16Bit_4X4R4G4B_ColorFormat ||
                     m_oFormat == Outputformats_e.Linear_16Bit_1A5R5G5B_ColorFormat ||
                     m_oFormat == Outputformats_e.Linear_16Bit_1A3C4R4G4B_ColorFormat ||
                     m_oFormat == Outputformats_e.Linear_16Bit_5R6G5B_ColorFormat ||
                     m_oFormat == Outputformats_e.Linear_32Bit_8X8R8G8B_ColorFormat
                     )
            {
                tileWidth = w;
                tileHeight = h;
                // uint.MaxValue switches off the index range check in converTile, because direct
                // pixels are whole ARGB values, not indices.
                colorCount = uint.MaxValue;
                iFormat = PixelFormat.Format32bppArgb; //the regular linear format
            }
            
            BitmapData bitData=null;
            try
            {
                // Locks the whole image, not only the region, converted to iFormat; any failure is
                // reported as a colour-depth mismatch.
                bitData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, iFormat);
            }
            catch (Exception)
            {
                throw new Exception("Input and Outputformat is not compatible (check Colordepth)\n");
            }
            void* pixelData = bitData.Scan0.ToPointer();
            try
            {
                // Steps by whole tiles. If w or h is not a multiple of the tile size, the last
                // tile reaches past the region. Row length example: a 13-pixel-wide 4bpp image has
                // 7-byte rows padded to stride 8, so 8*8/4 = 16 pixels.
                for (uint yTile = y; yTile < y + h; yTile += tileHeight)
                {
                    for (uint xTile = x; xTile < x + w; xTile += tileWidth)
                    {
                        print(String.Format("Convert at ({0};{1})-({2};{3})\n", xTile, yTile, tileWidth, tileHeight));
                        // Rows are Stride bytes apart, which GDI+ pads to whole 4-byte units, so
                        // the row length passed on is the stride counted in pixels.
                        converTile(pixelData, xTile, yTile, tileWidth, tileHeight, colorCount, (uint)(bitData.Stride * 8 / Image.GetPixelFormatSize(iFormat)), (uint)image.Height, iFormat);
                    }
                }
            }
            catch (Exception e)
            {
                //stop everything and show the error; store must not write the partial data
                m_printInterface.print("Error: " + e.Message);
                // The bitmap is unlocked before the rethrow so it is not left locked.
                image.UnlockBits(bitData);
                throw;
            }
            //die Farbpalette extrahieren
            m_pal = image.Palette.Entries.ToList();
 
            image.UnlockBits(bitData);
        }
        /// <summary>
        /// Returns the position of the first palette entry equal to s, or -1 if none matches. Color
        /// equality also compares whether a color is a named one, so a named color can fail to
        /// match an entry with the same ARGB value.
        /// </summary>
        private int getColorIndex(Bitmap image, Color s)
        {
            int i = 0;
            foreach (Color cMap in image.Palette.Entries)
            {
                if (s == cMap) return i;
                i++;
            }
            return -1;
        }
        /// <summary>
        /// Appends the pixels of one w by h tile at (x, y) to m_gfx, row by row, and throws on any
        /// index at or above c.
        /// </summary>
        unsafe private void converTile(void* rawData, uint x, uint y, uint w, uint h, uint c, uint bitmapWidth, uint bitMapHeight, PixelFormat pixelFormat) //c = number of colors
        {
            for (uint yCnt = y; yCnt < y + h; yCnt++)
            {
                for (uint xCnt = x; xCnt < x + w; xCnt++)
                {
                    uint colorIndex = getPixelIndex(rawData, xCnt, yCnt, bitmapWidth, bitMapHeight,pixelFormat);
                    // c is the color count, so the highest index is c - 1; uint.MaxValue (direct
                    // color) lets every value pass.
                    if ((colorIndex >= c && c != uint.MaxValue) || colorIndex < 0)
                        throw new Exception("Error: color index (" + colorIndex + " out of range (" + c + ")\n");
                    m_gfx.Add(colorIndex);
                }
            }
        }
        /// <summary>
        /// Takes effect for both files at the next store call.
        /// </summary>
        public void setWriteMode(writeMode_t wm)
        {
            m_writeMode = wm;
        }
        /// <summary>
        /// Takes effect for the .dat file at the next store call.
        /// </summary>
        public void setWriteForcedLength(int wlength)
        {
            m_forcedWriteLength = wlength;
        }
        public void setWriteBitWidth(int wbitwidth)
        {
            m_writeBitWidth = wbitwidth;
        }
        //for IPrint
        public void printd(string txt)
        {
            m_printInterface.printd(txt);
        }
        public void print(string txt)
        {
            m_printInterface.print(txt);
        }
    }
}
