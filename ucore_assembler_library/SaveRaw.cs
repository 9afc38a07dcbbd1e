/*
 * Writes assembled 16-bit words to a raw file as big-endian byte pairs, covering addresses 0 to
 * length-1. save first generates every opcode and indexes those holding data by pc in a sorted
 * map. It then walks each address, writing 0xffff where nothing sits, the generated word for an
 * ordinary opcode, or the word block of a binary entry. Debug messages go through the optional
 * IPrint given at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using xcore_tools;

namespace ucore_assembler_library
{
    public class SaveRaw : ISave, IPrint
    {

        IPrint m_iprint;
        bool m_enable;

        public SaveRaw(IPrint iprint)
        {
            m_iprint = iprint;
        }

        public string name()
        {
            return "raw";
        }

        public bool supportLength()
        {
            return false;
        }

        public bool save(string fileName, List<IOpcode<UInt16>> opcodes, UInt32 length)
        {
            string _fileName = fileName;
            // A missing .raw extension is appended case-insensitively, so "out" becomes "out.raw"
            // while "out.RAW" is kept as it is.
            if (!_fileName.EndsWith(".raw", StringComparison.CurrentCultureIgnoreCase)) _fileName += ".raw";
            using (FileStream outputStream = File.Open(_fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                SortedDictionary<UInt32, IOpcode<UInt16>> outputDictonary = new SortedDictionary<uint, IOpcode<ushort>>();
                UInt32 addr;
                foreach(IOpcode<UInt16> opcodeEntry in opcodes)
                {
                    // Every opcode is generated once here, before writing, and again at output
                    // time for non-binary entries. A label alone or an empty binary block holds
                    // no word.
                    opcodeEntry.generate();
                    addr = opcodeEntry.pc;
                    // A later entry with the same pc replaces the earlier one in the map.
                    if (!opcodeEntry.noData() && (!opcodeEntry.isBinary || opcodeEntry.lengthBinary > 0)) outputDictonary[addr] = opcodeEntry; 
                }
                for (UInt32 i = 0; i < length; i++)
                {
                    // Addresses with no entry are padded with 0xffff, written as the bytes 0xff
                    // 0xff.
                    UInt16 k = 0xffff;
                    if (outputDictonary.ContainsKey(i))
                    {
                        IOpcode<UInt16> opcode = outputDictonary[i];
                        if (opcode.isBinary)
                        {
                            // The block is capped at the words left from i.
                            uint length_binary = (opcode.lengthBinary > length - i) ? length - i : opcode.lengthBinary;
                            dprint(String.Format("SaveRaw: store binary from {0} length {1} words\n", i, length_binary));
                            for (int j = 0; j < length_binary; j++)
                            {
                                // The high byte is written first, so each word is big-endian in
                                // the file.
                                outputStream.WriteByte((Byte)(opcode.dataBinary[j] >> 8));
                                outputStream.WriteByte((Byte)(opcode.dataBinary[j]));
                            }
                            // Skips the rest of the block, and the loop's own increment lands i
                            // just past it: a 3-word block at 4 makes i 6 here, and the loop
                            // resumes at 7.
                            i += length_binary - 1;
                        }
                        else
                        {
                            k = opcode.generate();
                            outputStream.WriteByte(Convert.ToByte(k >> 8));
                            outputStream.WriteByte(Convert.ToByte((k & 0xff)));
                        }
                    }
                    else
                    {
                        outputStream.WriteByte(Convert.ToByte(k >> 8));
                        outputStream.WriteByte(Convert.ToByte((k & 0xff)));
                    }
                }
                outputStream.Close();
            }
            return true;
        }



        public bool enable { get { return m_enable; } set { m_enable = value; } }

        /// <summary>
        /// Forwards to the IPrint given at construction; with none, the text is dropped.
        /// </summary>
        public void print(string txt)
        {
            if (m_iprint != null) m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            if (m_iprint != null) m_iprint.dprint(txt);
        }
    }
}
