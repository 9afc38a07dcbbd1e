/*
 * Writes assembled 16-bit opcodes to output files through the ISave interface, which gives each
 * format a name, a flag for whether the length argument is used, an enable switch and a save call.
 * SaveDebug puts the opcode list, one label table and a version text into a DebugData object and
 * writes it with BinaryFormatter, so reading it back needs the same DebugData type. SaveMif builds
 * MIF text of exactly length 16-bit words. It first places each opcode's words by pc in a sorted
 * map, then writes every address from 0 to length-1, using the map or a fill value. Both savers
 * add their extension when it is missing and overwrite any existing file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace ucore_assembler_library
{
    /// <summary>
    /// BinaryFormatter needs this attribute and stores the private fields by name, so renaming or
    /// retyping them stops older .debug files from loading. The Labels and opcode objects held here
    /// must be serializable as well.
    /// </summary>
    [Serializable]
    public class DebugData
    {
        public DebugData(string iinfo, List<IOpcode<ushort>> iopcodes, Labels ilabels)
        {
            m_info = iinfo;
            m_opcodes = iopcodes;
            m_labels = ilabels;
        }

        /// <summary>
        /// Leaves all three fields null, so callers must handle null labels and opcodes.
        /// </summary>
        public DebugData()
        {
            m_info = null;
            m_opcodes = null;
            m_labels = null;
        }

        Labels m_labels;
        public Labels labels
        {
            get
            {
                return m_labels;
            }
        }

        string m_info;
        public string info
        {
            get
            {
                return m_info;
            }
        }

        List<IOpcode<UInt16>> m_opcodes;
        public List<IOpcode<UInt16>> opcodes
        {
            get
            {
                return m_opcodes;
            }
        }
    }

    public class SaveDebug : ISave
    {
        /// <summary>
        /// Only stored and returned; save does not read it, so deciding whether to call save is up
        /// to the caller.
        /// </summary>
        bool m_enable;

        public string name()
        {
            return "debug";
        }

        public bool supportLength()
        {
            // Returns false because save ignores its length argument.
            return false;
        }

        public bool save(string fileName, List<IOpcode<UInt16>> opcodes, uint length)
        {
            string fileNameD = fileName;
            // The check ignores case, so "out.DEBUG" is kept as it is, while "out.bin" becomes
            // "out.bin.debug".
            if (!fileNameD.EndsWith(".debug", StringComparison.CurrentCultureIgnoreCase))
            {
                fileNameD += ".debug";
            }

            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // Every opcode is assumed to share one label dictionary, so the first opcode's one is
            // saved; with no opcodes, null is saved.
            Labels labels = (opcodes.Count > 0) ? opcodes[0].labelDictonary : null;
            DebugData data = new DebugData("ucore Assembler debug data version 1.0", opcodes, labels);
            // FileMode.Create truncates a file that already exists.
            using (FileStream file = File.Open(fileNameD, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(file, data);
                file.Close();
            }

            return true;
        }

        public bool enable
        {
            get { return m_enable; }
            set { m_enable = value; }
        }

    }

    public class SaveMif : ISave
    {
        bool m_enable;

        public string name()
        {
            return "mif";
        }

        public bool supportLength()
        {
            // Returns true because length sets both DEPTH and the number of address lines written.
            return true;
        }

        public bool save(string fileName, List<IOpcode<UInt16>> opcodes, uint length)
        {
            string fileNameD = fileName;
            if (!fileNameD.EndsWith(".mif", StringComparison.CurrentCultureIgnoreCase))
            {
                fileNameD += ".mif";
            }
            using (FileStream file = File.Open(fileNameD, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                StringBuilder txt = new StringBuilder();
                // Example: a length of 4 gives DEPTH=4 and addresses 00000000 to 00000003. These
                // are written in decimal, which matches ADDRESS_RADIX=UNS.
                string header = string.Format("WIDTH=16;\nDEPTH={0};\nADDRESS_RADIX=UNS;\nDATA_RADIX=HEX;\nCONTENT BEGIN\n", length);
                txt.Append(header);
                // Both the opcode count and each opcode's last address are checked against
                // length, so nothing is left out of the output.
                if (opcodes.Count > length)
                {
                    throw new Exception("Error: Listing is greater as mif address count");
                }
                // Keyed by word address, so the fill loop below can look up each address and leave
                // gaps empty.
                SortedDictionary<UInt32, string> dataList = new SortedDictionary<uint, string>();
                foreach (IOpcode<UInt16> o in opcodes)
                {
                    UInt16 value = o.generate();
                    UInt32 pc = o.pc;
                    // Example: with a length of 16, a binary opcode at pc 14 with lengthBinary 3
                    // reaches address 17 and throws. Opcodes with noData skip this check and write
                    // nothing.
                    if (!o.noData() && pc + (o.isBinary ? o.lengthBinary : 1) > length)
                    {
                        throw new Exception("Error: Listing is greater as mif address count");
                    }
                    if (o.isBinary)
                    {
                        for (int i = 0; i < o.lengthBinary; i++)
                        {
                            // A binary opcode fills consecutive addresses from its pc; a later
                            // entry at the same address overwrites an earlier one.
                            dataList[(uint)(pc + i)] = string.Format("    {0:D8} : {1:X4};-- binary\n", (uint)(pc + i), o.dataBinary[i]);
                        }
                    }
                    else if (!o.noData())
                    {
                        dataList[pc] = string.Format("    {0:D8} : {1:X4};-- {2}\n", pc, value, o.trace(true));
                    }
                }
                for (uint i = 0; i < length; i++)
                {
                    if (dataList.ContainsKey(i))
                    {
                        txt.Append(dataList[i]);
                    }
                    else
                    {
                        // Addresses nothing writes to are filled with FFFF.
                        txt.Append(string.Format("    {0:D8} : {1:X4};-- {2}\n", i, 0xffff, "empty"));
                    }
                }
                // Closes the CONTENT BEGIN block that the header opened.
                txt.Append("END;\n");
                char[] txtC = txt.ToString().ToCharArray();
                byte[] txtB = new byte[txtC.Length];
                for (int i = 0; i < txtC.Length; i++)
                {
                    // Each char is narrowed to one byte, so only ASCII text is kept correctly;
                    // other characters, such as non-ASCII text in a trace, lose their high bits.
                    txtB[i] = (byte)txtC[i];
                }
                // txtB has the same length as txtC, so every narrowed byte is written.
                file.Write(txtB, 0, txtC.Length);
                file.Close();
            }
            return true;
        }


        public bool enable
        {
            get { return m_enable; }
            set { m_enable = value; }
        }
    }
}
