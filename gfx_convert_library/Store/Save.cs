/*
 * Turns an in-memory DataStream into one file in one of four layouts: raw binary, MIF, assembler
 * or C text. write picks the writer by mode. Each writer adds its own extension to the given name
 * and pads with zeros up to forceLength. The text writers build the whole content in a
 * StringBuilder and then write it out byte by byte. They group the data into 8-, 16- or 32-bit
 * big-endian words, read through DataStream's word-indexed Read overloads, and throw for any other
 * width.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using gfx_convert_library.Store;

namespace gfx_convert_library.Store
{
    /// <summary>
    /// Holds no state and every member is static, so callers use Save.write directly.
    /// </summary>
    class Save
    {
        /// <summary>
        /// Writes one stream in the chosen format; forceLength pads with zeros up to that many
        /// bytes but never truncates.
        /// </summary>
        public static bool write(string fileName, writeMode_t type, DataStream datas,long forceLength,int dataWidth = 32,string extra = "")
        {
            //1. case RAW
            if (type == writeMode_t.RAW)
            {
                // RAW output ignores dataWidth and extra.
                return writeRaw(fileName, datas,forceLength);
            }
            //2. case MIF
            else if (type == writeMode_t.MIF)
            {
                // MIF output uses dataWidth but ignores extra.
                return writeMif(fileName, datas, forceLength,dataWidth);
            }
            //2. case ASM
            else if (type == writeMode_t.ASM)
            {
                // ASM is the only mode that uses extra, as the opcode written before each value.
                return writeASM(fileName, datas, forceLength, dataWidth,extra);
            }
            //2. case C
            else if(type == writeMode_t.C)
            {
                // C output uses dataWidth but ignores extra.
                return writeC(fileName, datas, forceLength, dataWidth);
            }
            // An unknown mode writes nothing and returns false.
            return false;
        }
        /// <summary>
        /// File.Create replaces any existing file; with the name DataConvert passes in, the file
        /// ends in .dat.raw.
        /// </summary>
        private static bool writeRaw(string fileName, DataStream datas,long forceLength)
        {
            //1. Filehandle reservieren
            FileStream fs = File.Create(fileName +".raw");

            BinaryWriter bw = new BinaryWriter(fs);

            //2. Schreiben
            long dataLength = datas.Length;
            // The output is the longer of the data and the forced length. Example: 100 data bytes
            // with forceLength 256 give 156 trailing zeros.
            long writeLength = (forceLength > dataLength) ? forceLength : dataLength;

            if (writeLength >= 0)
            {
                byte[] outBytes = new byte[writeLength];
                for (int a = 0; a < writeLength; a++) outBytes[a] = 0;
                // Only the real data is copied; the rest of the buffer stays zero.
                datas.Read(outBytes, 0, (int)dataLength);

                // BinaryWriter.Write(byte[]) writes the bytes as they are, with no length prefix,
                // so the file is exactly writeLength bytes.
                bw.Write(outBytes);
            }

            //3. Files schliessen
            bw.Close();
            fs.Close();

            // File errors surface as exceptions rather than as a false result.
            return true;
        }
        private static bool writeMif(string fileName, DataStream datas, long forceLength, int dataWidth)
        {
            // FileMode.Create truncates an existing file, and FileShare.None keeps other handles
            // out while it is written.
            using (FileStream fs = File.Open(fileName + ".mif", FileMode.Create, FileAccess.Write, FileShare.None))
            {
                long dataLength = datas.Length;
                long writeLength = (forceLength > dataLength) ? forceLength : dataLength;

                // DEPTH is the word count, writeLength*8/dataWidth, which equals the loop count
                // below. Example: 100 bytes at width 16 give DEPTH=50 and 50 content lines with
                // addresses 0 to 49 in decimal.
                StringBuilder mifData = new StringBuilder();
                //3. create mif header
                mifData.Append(String.Format("WIDTH={0};\nDEPTH={1};\nADDRESS_RADIX=UNS;\nDATA_RADIX=HEX;\nCONTENT BEGIN\n", dataWidth, writeLength * 8 / dataWidth));

                // Only widths 8, 16 and 32 are handled; any other width throws after File.Open has
                // already created the file, so an empty file is left behind.
                if (dataWidth == 8)
                {
                    for (int a = 0; a < writeLength; a++)
                    {
                        byte data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        // Each content line holds the address as eight decimal digits and the
                        // value as two hex digits; bytes past dataLength come out as 00.
                        mifData.Append(String.Format("    {0:D8} : {1:X2};\n", a, data));
                    }
                }
                else if (dataWidth == 16)
                {
                    for (int a = 0; a < writeLength / 2; a++)
                    {
                        ushort data = 0;
                        // a counts words while dataLength counts bytes, so words past the data
                        // read as 0 through DataStream.
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        mifData.Append(String.Format("    {0:D8} : {1:X4};\n", a, data));
                    }
                }
                else if (dataWidth == 32)
                {
                    // Words are read big-endian through DataStream, so bytes 12 34 56 78 form
                    // 0x12345678 at address 0.
                    for (int a = 0; a < writeLength / 4; a++)
                    {
                        uint data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        mifData.Append(String.Format("    {0:D8} : {1:X8};\n", a, data));
                    }
                }
                else throw new Exception("unsupported bit witdh");
                // The closing END; follows the last content line; with zero length the content
                // section is empty.
                mifData.Append("END;\n");

                string mifFileData = mifData.ToString();
                // Each char is written as one byte, and Convert.ToByte throws for any char above
                // 255.
                foreach (char c in mifFileData) fs.WriteByte(Convert.ToByte(c));
                fs.Close();
            }
            return true;
        }



        /// <summary>
        /// opcodeName is the extra argument of write, which DataConvert fills from its own
        /// constructor argument.
        /// </summary>
        private static bool writeASM(string fileName, DataStream datas, long forceLength, int dataWidth, string opcodeName)
        {
            using(FileStream fs = File.Open(fileName + ".asm", FileMode.Create, FileAccess.Write, FileShare.None))
            {
                long dataLength = datas.Length;
                long writeLength = (forceLength > dataLength) ? forceLength : dataLength;

                // An empty opcode falls back to "word".
                if (opcodeName.Length == 0) opcodeName = "word";

                // The header is an assembler comment line giving the width and the word count,
                // computed the same way as the MIF DEPTH.
                StringBuilder asmData = new StringBuilder();
                //3. create asm header
                asmData.Append(String.Format("\t\t; bit width={0} length = {1}\n", dataWidth, writeLength * 8 / dataWidth));

                if (dataWidth == 8)
                {
                    for (int a = 0; a < writeLength; a++)
                    {
                        byte data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        // Each line holds one value in hex with a $ prefix and its word address in
                        // a trailing comment.
                        asmData.Append(String.Format("    " + opcodeName + "    ${0:X2}  ;at {1:D8}\n", data,a));
                    }
                }
                else if (dataWidth == 16)
                {
                    // Example: bytes 12 34 56 78 at width 16 with opcode word give two lines, '
                    // word    $1234  ;at 00000000' and '    word    $5678  ;at 00000001'.
                    for (int a = 0; a < writeLength / 2; a++)
                    {
                        ushort data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        asmData.Append(String.Format("    " + opcodeName + "    ${0:X4}  ;at {1:D8}\n", data,a));
                    }
                }
                else if (dataWidth == 32)
                {
                    for (int a = 0; a < writeLength / 4; a++)
                    {
                        uint data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        asmData.Append(String.Format("    " + opcodeName + "    ${0:X8}  ;at {1:D8}\n", data,a));
                    }
                }
                else throw new Exception("unsupported bit witdh");

                string asmFileData = asmData.ToString();
                // As in writeMif, each char becomes one byte, so an opcode name containing a char
                // above 255 makes Convert.ToByte throw.
                foreach (char c in asmFileData) fs.WriteByte(Convert.ToByte(c));
                fs.Close();
            }
            return true;
        }


        /// <summary>
        /// The output is a bare 'data = {...}' assignment with no type, with values split across
        /// lines in blocks of up to 1024.
        /// </summary>
        private static bool writeC(string fileName, DataStream datas, long forceLength, int dataWidth)
        {
            using (FileStream fs = File.Open(fileName + ".c", FileMode.Create, FileAccess.Write, FileShare.None))
            {
                long dataLength = datas.Length;
                long writeLength = (forceLength > dataLength) ? forceLength : dataLength;

                // With no data and no forced length every loop is skipped, and the file holds only
                // 'data = {}' and a newline.
                StringBuilder cData = new StringBuilder();
                //3. create c array header
                cData.Append("data = {");
                if (dataWidth == 8)
                {
                    // Example: bytes 01 02 03 give 'data = {0x01,', a newline, then '0x02,0x03}'.
                    for (int a = 0; a < writeLength; a++)
                    {
                        byte data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        
                        // The last element gets no comma so the array closes cleanly.
                        cData.Append(String.Format("0x{0:X2}{1}", data,(a!=writeLength-1)? ",":""));
                        // Newlines go after element 0 and every 1024th element after it, unlike
                        // the 16-bit branch.
                        if (a % 1024 == 0)
                            cData.Append("\n");
                    }
                }
                else if (dataWidth == 16)
                {
                    for (int a = 0; a < writeLength / 2; a++)
                    {
                        ushort data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        // The comma test uses the word count writeLength/2, matching the loop
                        // bound.
                        cData.Append(String.Format("0x{0:X4}{1}", data, (a != writeLength /2 -1) ? "," : ""));
                        // Here the break follows elements 1023, 2047 and so on, so each full line
                        // holds exactly 1024 words.
                        if (a % 1024 == 1023)
                            cData.Append("\n");
                    }

                }
                else if (dataWidth == 32)
                {
                    for (int a = 0; a < writeLength / 4; a++)
                    {
                        uint data = 0;
                        if (a < dataLength)
                        {
                            datas.Read(out data, a);
                        }
                        cData.Append(String.Format("0x{0:X8}{1}", data,(a!=writeLength/4-1)?",":""));
                        // The break placement matches the 8-bit branch: after element 0, then
                        // after every 1024th element.
                        if (a % 1024 == 0)
                            cData.Append("\n");
                    }
                }
                else throw new Exception("unsupported bit witdh");
                cData.Append("}\n");

                string cFileData = cData.ToString();
                foreach (char c in cFileData) fs.WriteByte(Convert.ToByte(c));
                fs.Close();
            }
            // Returns true once the file has been written; a failure shows only as an exception.
            return true;
        }
    }
}
