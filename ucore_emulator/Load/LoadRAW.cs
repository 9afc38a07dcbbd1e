/*
 * Copies a raw binary file into emulator memory as 16-bit words, one word per address, and reports
 * the word count through the print interface. BinaryReader reads each byte pair little-endian. The
 * main-memory overload swaps the two bytes only on request and starts at address 0; the
 * external-memory overload always swaps them and shifts every address by an offset. Both catch any
 * exception, print its message and return false; loadLength then stays 0, and any words already
 * written stay in memory.
 */
using System;
using System.IO;
using ucore_emulator.core.components.memory;
using memext = ucore_emulator.core.components.extMemory;
using System.Windows.Forms;
using ucore_emulator.core.components;
using xcore_tools;

namespace ucore_emulator.Load
{

    public class LoadRAW : ILoad
    {

        #region ILoad Members

        /// <summary>
        /// Fixed name under which this loader identifies itself.
        /// </summary>
        public string name()
        {
            return "LoadRAW";
        }
        public bool load(IPrint printInterface, string filename, IMemIO mem, out int loadLength, bool byteSwap)
        {
            loadLength = 0;
            try
            {
#region 16 Bit Load
                // The using blocks close the file when a read or a memory write throws.
                using (System.IO.FileStream fs = System.IO.File.OpenRead(filename))
                using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
                {
                    int fileLength = (int)fs.Length;
                    // The loop runs fileLength / 2 times, so an odd trailing byte is never read; a
                    // 5-byte file gives 2 words, at addresses 0 and 1.
                    for (uint i = 0; i < fileLength / 2; i++)
                    {
                        ushort word = br.ReadUInt16();
                        if (byteSwap)
                        {
                            // Exchanges the two bytes: 0x1234 shifted right gives 0x12, shifted
                            // left gives 0x123400 and is cut to 0x3400 by the cast, so the result
                            // is 0x3412.
                            word = (ushort)((word >> 8) | (word << 8));
                        }
                        mem.write(i, word);
                    }
                    printInterface.print("Load " + (fileLength / 2) + " words (16 Bit)\n");
                    loadLength = (fileLength / 2);
                    br.Close();
                    fs.Close();
                }
#endregion 16 Bit Load
            }
            catch (Exception e)
            {
                printInterface.print(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: with addressOffset 0x100, a 4-byte file writes its two words to addresses 0x100
        /// and 0x101.
        /// </summary>
        public bool load(IPrint printInterface, string filename, memext.IExtMemory mem, out int loadLength, uint addressOffset)
        {
            loadLength = 0;
            try
            {
                #region 16 Bit Load
                // The using blocks close the file when a read or a memory write throws.
                using (System.IO.FileStream fs = System.IO.File.OpenRead(filename))
                using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
                {
                    int fileLength = (int)fs.Length;
                    for (uint i = 0; i < fileLength / 2; i++)
                    {
                        ushort word = br.ReadUInt16();
                        // Unlike the main-memory overload, this one has no byteSwap switch, so
                        // every word is swapped.
                        word = (ushort)((word >> 8) | (word << 8));
                        mem.write(i + addressOffset, word);
                    }
                    printInterface.print("Load " + (fileLength / 2) + " words (16 Bit) into external device\n");
                    loadLength = (fileLength / 2);
                    br.Close();
                    fs.Close();
                }
                #endregion 16 Bit Load
            }
            catch (Exception e)
            {
                printInterface.print(e.Message);
                return false;
            }

            return true;
        }
        #endregion
    }
}
