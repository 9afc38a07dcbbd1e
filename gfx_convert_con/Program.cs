/*
 * A command-line front end for an image conversion library. It reads flag/value pairs into local
 * settings and checks that the source, destination and format are present. It then maps the format
 * and output-type names to library enum values, loads the source file as a System.Drawing.Bitmap
 * and passes it to a DataConvert instance. The converter is set up first (code, bit width, forced
 * length, write mode), then convert runs over the whole image, then store. Library messages reach
 * the console through a nested print adapter. Every error prints a message and leaves Main with a
 * plain return.
 */
using System;
using gfx_convert_library;
using gfx_convert_library.converter;

namespace gfx_convert_con {
    class Program {
        static void Main(string[] args) {
            string source = "";
            string dest = "";
            string format = "";
            // These defaults apply when the matching flag is absent: RAW output, opcode "word",
            // 32-bit data width, code 0 and forced length 0.
            string wFormat = "RAW";
            string opCode = "word";
            int bitWidth = 32;
            uint code = 0;
            int forcedLength = 0;
            Outputformats_e outFormat = Outputformats_e.UNKNOWN;

            int argCount = args.Length;

            // Running with no arguments only prints the usage text and converts nothing.
            if (argCount == 0) {
                print("Usage: gfx_convert_con.exe -s sourceFile -o destFile -f format [-w outputType] [-bw data width] [-fl force length] [-c code]\n");
                print("\n");
                print("Description:   -s          source file\n");
                print("               -o          output file\n");
                print("               -f          format to write (see below)\n");
                print("                            Linear_32_8X8R8G8B\n");
                print("                            Linear_16_4X4R4G4B\n");
                print("                            Linear_16_1A5R5G5B\n");
                print("                            Linear_16_1A3C4R4G4B\n");
                print("                            Linear_16_5R6G5B\n");
                print("                            Linear_1\n");
                print("                            Linear_4\n");
                print("                            Linear_8\n");
                print("                            Tile_16x16x4\n");
                print("                            Tile_8x8x4\n");
                print("                            Tile_16x16x8\n");
                print("                            Tile_8x8x8\n");
                print("               -w          output type (see below), default is RAW\n");
                print("                            MIF\n");
                print("                            RAW\n");
                print("                            ASM\n");
                print("                            C\n");
                print("               -c          code (will set to every pixel see C in format)\n");
                print("               -ao         assembler opcode\n");
                print("               -bw          datatype width in bits (only for ASM/C/MIF, default is 32)\n");
                print("               -fl          force output length (only for ASM/C/MIF,0 is full length, default is 0)\n");
                print("\n");
                return;
            }

            // Each token is tested against the flag names. A flag reads the next token as its
            // value but does not skip it, so on the next pass that value is matched again and
            // usually falls into default. If a flag appears twice, the later value overwrites the
            // earlier one.
            for (uint count = 0; count < argCount; count++) {

                switch (args[count]) {
                    case "-bw":
                        // A flag must have a value after it. For example, with args ["-s"] the
                        // count is 1, and 0 + 1 >= 1, so the error is reported and Main returns.
                        if (count + 1 >= argCount) {
                            print("error: no data width after -bw\n");
                            return;
                        }
                        try {
                            // Convert.ToInt32 throws on text that is not a number and on values
                            // outside the Int32 range. The exception message is shown and Main
                            // stops.
                            bitWidth = Convert.ToInt32(args[count + 1]);
                        } catch (Exception error) {
                            print("error: invalid data width (" + error.Message + ")\n");
                            return;
                        }

                        break;

                    case "-ao":
                        if (count + 1 >= argCount) {
                            print("error: no data width after -ao\n");
                            return;
                        }
                        // The opcode is taken as given and later passed to the DataConvert
                        // constructor.
                        opCode = args[count + 1];
                        break;

                    case "-fl":
                        if (count + 1 >= argCount) {
                            print("error: no length after -fl\n");
                            return;
                        }
                        try
                        {
                            // According to the usage text, 0 means full length. Any integer is
                            // accepted here, and no range check is made.
                            forcedLength = Convert.ToInt32(args[count + 1]);
                        }
                        catch (Exception error)
                        {
                            print("error: invalid length (" + error.Message + ")\n");
                            return;
                        }

                        break;

                    case "-c":
                        if (count + 1 >= argCount) {
                            print("error: no value after -c\n");
                            return;
                        }
                        try {
                            // Convert.ToUInt32 rejects negative numbers such as "-1" with an
                            // OverflowException, so a code must be a non-negative decimal number.
                            code = Convert.ToUInt32(args[count + 1]);
                        } catch (Exception error) {
                            print("error: invalid value (" + error.Message + ")\n");
                            return;
                        }
                        break;

                    case "-w":
                        if (count + 1 >= argCount) {
                            print("error: no type -w\n");
                            return;
                        }
                        // The output type is stored unchecked here. An unknown name is rejected
                        // later, when it is mapped to writeMode_t.
                        wFormat = args[count + 1];
                        break;

                    case "-f":
                        if (count + 1 >= argCount) {
                            print("error: no format after -f\n");
                            return;
                        }
                        format = args[count + 1];
                        break;

                    case "-s":
                        if (count + 1 >= argCount) {
                            print("error: no source file after -s\n");
                            return;
                        }
                        source = args[count + 1];
                        break;
                    case "-o":
                        if (count + 1 >= argCount) {
                            print("error: no destination file after -o\n");
                            return;
                        }
                        dest = args[count + 1];
                        break;

                    default:
                        break;
                }

            }

            // The required settings are checked in this order: destination, source, format. Only
            // the first one missing is reported.
            if (dest == "") {
                print("error: no destination file!\n");
                return;
            }

            if (source == "") {
                print("error: no source file!\n");
                return;
            }

            if (format == "") {
                print("error: no format!\n");
                return;
            }


            // UNKNOWN is used as the "no match" value. The names are matched exactly and
            // case-sensitively, so "linear_8" is rejected.
            outFormat = Outputformats_e.UNKNOWN;
            switch (format) {
                case "Linear_32_8X8R8G8B":
                    outFormat = Outputformats_e.Linear_32Bit_8X8R8G8B_ColorFormat;
                    break;
                case "Linear_16_4X4R4G4B":
                    outFormat = Outputformats_e.Linear_16Bit_4X4R4G4B_ColorFormat;
                    break;
                case "Linear_16_1A5R5G5B":
                    outFormat = Outputformats_e.Linear_16Bit_1A5R5G5B_ColorFormat;
                    break;
                case "Linear_16_1A3C4R4G4B":
                    outFormat = Outputformats_e.Linear_16Bit_1A3C4R4G4B_ColorFormat;
                    break;
                case "Linear_16_5R6G5B":
                    outFormat = Outputformats_e.Linear_16Bit_5R6G5B_ColorFormat;
                    break;
                case "Linear_1":
                    outFormat = Outputformats_e.Linear_1BitColor;
                    break;
                case "Linear_4":
                    outFormat = Outputformats_e.linear_4BitColor;
                    break;
                case "Linear_8":
                    outFormat = Outputformats_e.linear_8BitColor;
                    break;
                case "Tile_16x16x4":
                    outFormat = Outputformats_e.Tiled_16x16PixelBlock_4BitColor;
                    break;
                case "Tile_8x8x4":
                    outFormat = Outputformats_e.Tiled_8x8PixelBlock_4BitColor;
                    break;
                case "Tile_16x16x8":
                    outFormat = Outputformats_e.Tiled_16x16PixelBlock_8BitColor;
                    break;
                case "Tile_8x8x8":
                    outFormat = Outputformats_e.Tiled_8x8PixelBlock_8BitColor;
                    break;
            }

            if (outFormat == Outputformats_e.UNKNOWN) {
                print("error: unknown format!\n");
                return;
            }

            // Every named case assigns wType, and any other name returns. So the initial RAW value
            // only serves to make the variable definitely assigned.
            writeMode_t wType = writeMode_t.RAW;
            switch (wFormat) {
                case "MIF":
                    wType = writeMode_t.MIF;
                    break;
                case "RAW":
                    wType = writeMode_t.RAW;
                    break;
                case "ASM":
                    wType = writeMode_t.ASM;
                    break;
                case "C":
                    wType = writeMode_t.C;
                    break;
                default:
                    print("error: unknown output type!\n");
                    return;
            }

            // One handler covers loading the bitmap, building the converter, converting and
            // storing. A missing or unreadable source file, or any library failure, ends with an
            // error message and never prints the success line.
            try {

                System.Drawing.Bitmap sourceImg = new System.Drawing.Bitmap(source);

                // The destination path, the format enum, the opcode and a console print adapter go
                // to the converter when it is created. All other settings are applied afterward
                // through setters.
                DataConvert converter = new DataConvert(dest, outFormat, new printOutputDirector(), opCode);
                converter.code = code;

                // These settings are applied before convert and store are called. Per the usage
                // text, bit width and forced length only affect ASM, C and MIF output.
                converter.setWriteBitWidth(bitWidth);
                converter.setWriteForcedLength(forcedLength);
                converter.setWriteMode(wType);

                // The whole image is converted, starting at 0, 0 and using the bitmap's width and
                // height cast to uint. For example, a 320x240 image passes 0, 0, 320, 240.
                converter.convert(sourceImg, 0, 0,(uint)sourceImg.Width,(uint)sourceImg.Height);

                // store runs only if convert returned without throwing.
                converter.store();

                print("finish successfully\n");
            } catch (Exception e) {
                print("error: " + e.Message + "\n");
                return;
            }
        }
        /// <summary>
        /// The single console sink, used both for Main's own messages and for the library's
        /// messages through the adapter.
        /// </summary>
        private static void print(string txt) {
            Console.Write(txt);
        }

        /// <summary>
        /// Adapts the library's IGFXConvertPrint callbacks to the console. print is forwarded to
        /// Program.print. printd has an empty body, so text sent to it is dropped and never shown.
        /// </summary>
        public class printOutputDirector : IGFXConvertPrint {
            public void print(string txt) {
                gfx_convert_con.Program.print(txt);
            }
            public void printd(string txt) {
            }
        }

    }
}
