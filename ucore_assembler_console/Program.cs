/*
 * Command-line front end that turns arguments into settings, then drives an Assembler through
 * loading, assembling, optional tracing and storing, with progress messages on the console. One
 * pass over args fills local settings, and the later checks reject a missing source file, or
 * output formats chosen without a destination. The assembler is built around an assemblerDirector,
 * its IPrint object, whose dprint is gated by -dlog. Steps run in a fixed order (loadFile,
 * warningLevel, assemble, trace, storeFile), and each failure returns early. Afterwards it reports
 * word usage against the store size and the elapsed time from a high-resolution counter.
 */
using System;
using System.Collections.Generic;

using ucore_assembler_library;


namespace ucore_assembler_console
{
    class Program
    {

        static void Main(string[] args)
        {
            string src = "";
            string dest = "";
            bool debugLog = false;
            bool waitForKey = false;
            // Default number of store words, used as the file word count unless -stnotfixed
            // replaces it with the assembler's last address.
            UInt32 fixedStoreSize = 16384;
            UInt32 warningLevel = 2;
            bool trace = false;
            bool notFixedStoresize = false;
            // Each format flag appends one entry, so repeating a flag adds it twice; an empty list
            // means no -o is required.
            List<Assembler.storeTypes_t> storeTypes = new List<Assembler.storeTypes_t>();


            var len = args.Length;

            if (len == 0)
            {
                print("Usage: ucore_assembler_console -s sourceFile [-o destFile] [-wkey][-dlog][...]\n");
                print("\n");
                print("Description:   -s          source file\n");
                print("               -o          output file (will extended with .mif or .raw)\n");
                print("               -wkey       wait for key after programm end\n");
                print("               -wlevel     set warning level (2 is default)\n");
                print("               -trace      enable trace\n");
                print("               -dlog       enable debug log\n");
                print("               -smif       store as MIF\n");
                print("               -sraw       store as raw\n");
                print("               -sdebug     store as debug (emulator)\n");
                print("               -stlength   set fixed store address count (default 16384)\n");
                print("               -stnotfixed set no fixed storesize\n");
                return;
            }
            // Options that take a value read args[n + 1] without skipping it, so the value is
            // visited next as its own argument. It falls to default unless it matches an option.
            // Unknown arguments are ignored, and a repeated option overwrites the earlier value.
            for (uint n = 0; n < len; n++)
            {
                switch (args[n])
                {
                    case "-smif":
                        storeTypes.Add(Assembler.storeTypes_t.st_mif);
                        break;
                    case "-sraw":
                        storeTypes.Add(Assembler.storeTypes_t.st_raw);
                        break;
                    case "-sdebug":
                        storeTypes.Add(Assembler.storeTypes_t.st_debug);
                        break;
                    case "-wkey":
                        waitForKey = true;
                        break;
                    case "-wlevel":
                        // A value must follow the flag; otherwise the program stops instead of
                        // indexing past the array.
                        if (n + 1 >= len)
                        {
                            print("error: no level after -wlevel\n");
                            return;
                        }
                        // Like -stlength, a non-numeric or negative level is reported.
                        try
                        {
                            warningLevel = Convert.ToUInt32(args[n + 1]);
                        }
                        catch (Exception)
                        {
                            print("error: -wlevel number is invalid\n");
                            return;
                        }
                        break;
                    case "-trace":
                        trace = true;
                        break;
                    case "-dlog":
                        debugLog = true;
                        break;
                    case "-s":
                        if (n + 1 >= len)
                        {
                            print("error: no source file after -s\n");
                            return;
                        }
                        src = args[n + 1];
                        break;
                    case "-stlength":
                        if (n + 1 >= len)
                        {
                            print("error: no count after -mifacount\n");
                            return;
                        }
                        try
                        {
                            // Convert.ToUInt32 throws for text that is not a number or is outside
                            // the UInt32 range, so "abc", "-5" or "5000000000" all end in the
                            // error below.
                            fixedStoreSize = Convert.ToUInt32(args[n + 1]);
                        }
                        catch (Exception)
                        {
                            print("error: -stlength number is ivalid\n");
                            return;
                        }
                        break;
                    case "-stnotfixed":
                        notFixedStoresize = true;
                        break;
                    case "-o":
                        if (n + 1 >= len)
                        {
                            print("error: no destination file after -o\n");
                            return;
                        }
                        dest = args[n + 1];
                        break;
                    default:
                        break;
                }
            }


            // The destination check runs before the source check, so with neither given but a
            // format chosen, only the destination error is shown.
            if (storeTypes.Count > 0 && dest == "")
            {
                print("error: no destination file selected but mif or raw output enabled\n");
                return;
            }

            if (src == "")
            {
                print("error: no source file\n");
                return;
            }


            // The debugLog flag travels only into the director, where it decides whether dprint
            // text reaches the console.
            assemblerDirector aDirector = new assemblerDirector(debugLog);
            Assembler assembler = new Assembler(aDirector);

            xcore_tools.Common.hiresCounter hr = new xcore_tools.Common.hiresCounter();
            // Timing starts before loading, so the elapsed time covers load, assemble, trace,
            // store and the usage line.
            hr.start();

            assembler.sourceFileName = src;
            assembler.destFileName = dest;


            print("Load source\n");
            if (!assembler.loadFile())
            {
                print("error: load file to assemble fail!\n");
                return;
            }

            assembler.warningLevel = warningLevel;

            print("Assemble\n");
            // A failed assemble exits without printing anything here.
            if (!assembler.assemble()) /* assemble all files */
            {
                return;
            }

            if (trace)
            {
                print("Trace opcodes\n");
                assembler.trace();
            }

            // Held as doubles so the percentage and lines-per-second divisions below are floating
            // point.
            double usedWords = assembler.dataCount;
            double fileLineCount = assembler.lineCount;
            double fileWordCount = fixedStoreSize;


            if (notFixedStoresize)
            {
                // This overrides any -stlength value.
                fileWordCount = assembler.lastAddress;
            }
            print("Store to destination\n");


            try
            {
                if (!assembler.storeFile(storeTypes, (uint)fileWordCount))
                {
                    print("error: store assembled file(s) fail!\n");
                    return;
                }
            }
            catch (Exception error)
            {
                print("error: store assembled file(s) fail! Reason '" + error.Message + "'\n");
                return;
            }

            // Example: 4096 used of 16384 gives 100.0 / 16384 * 4096 = 25, printed as "25" because
            // the ## pattern drops zero digits. A zero word count yields infinity or NaN instead
            // of an exception.
            print(String.Format("Use {0} of {1} words ({2:##.##}%)\n", usedWords, fileWordCount, 100.0 / fileWordCount * usedWords));
            
            hr.stop();
            double time = hr.elapsed();
            // Lines per second is lineCount / time; a zero elapsed time prints infinity instead of
            // throwing.
            print(String.Format("Finished to assemble {0} lines in {1:.00}s ({2:.0} ls)\n",
                                               fileLineCount, time, fileLineCount / time));

            if (waitForKey)
            {
                Console.ReadKey();
            }

        }

        /// <summary>
        /// Single console output path shared by Main and the director.
        /// </summary>
        private static void print(string txt)
        {
            Console.Write(txt);
        }

        /// <summary>
        /// Adapter that gives the assembler console output through the xcore_tools.IPrint
        /// interface.
        /// </summary>
        public class assemblerDirector : xcore_tools.IPrint
        {
            private bool m_debugPrintEnable;

            public assemblerDirector(bool debugPrintEnable)
            {
                m_debugPrintEnable = debugPrintEnable;
            }
            
            public void print(string txt)
            {
                Program.print(txt);
            }

            /// <summary>
            /// Debug text is dropped unless the director was created with debug printing enabled.
            /// </summary>
            public void dprint(string txt)
            {
                if (m_debugPrintEnable)
                {
                    Program.print(txt);
                }
            }

        }
    }
}
