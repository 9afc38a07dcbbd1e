/*
 * Assembles source lines into 16-bit opcodes and hands them out as memory images or trace output.
 * Callers run loadFile to fill m_lines, then assemble, which creates fresh opcode and label
 * collections and calls parse; storeFile, getRawData and the trace methods then read m_opcodes.
 * Parsing runs the Preprocessor and turns its non-empty defines into labels. It then walks the
 * lines and assigns each opcode a program counter, which .org, binary blocks and real instructions
 * advance. Last, it resolves labels and reports hazards. A failed parse leaves m_opcodes null, and
 * all printing is forwarded to the IPrint given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ucore_assembler_library.Data;
using xcore_tools;
using xcore_tools.Common;
using System.Text.RegularExpressions;

namespace ucore_assembler_library
{
    /// <summary>
    /// Implements IPrint itself so that the file reader, preprocessor and opcodes can be given this
    /// instance and report through the same sink.
    /// </summary>
    public class Assembler : bitExtraction, IPrint
    {
        /// <summary>
        /// Sink that print and dprint forward to; set once in the constructor.
        /// </summary>
        IPrint m_iprint;
        string m_sourceFileName = "";
        string m_destFileName = "";
        string m_incDir = "";

        /// <summary>
        /// Address of the next opcode during the parse pass; reset to 0 at its start and
        /// overwritten by .org.
        /// </summary>
        uint m_pc;
        uint m_stopLabelCounter;

        /// <summary>
        /// Opcodes in source order, including label-only ones; recreated by assemble and set to
        /// null when parsing fails.
        /// </summary>
        List<IOpcode<UInt16>> m_opcodes;
        List<xcore_tools.Data.Line> m_lines;

        /// <summary>
        /// Shared by every Opcode during parsing, so labels defined on any line and preprocessor
        /// defines can be resolved by any other opcode.
        /// </summary>
        Labels m_labels;
        bool m_hazardCheckRegReqLoad;
        bool m_hazardIrqDelaySlot;
        bool m_hazardStall;

        /// <summary>
        /// Matches leading whitespace, a dot command, a decimal number and an optional ; comment,
        /// e.g. "   .org 256 ; start" gives cmd ".org" and value "256"; at least one leading
        /// whitespace character is required, so a dot command in column 0 goes to Opcode parsing
        /// instead.
        /// </summary>
        const string m_realtime_cmd_value = @"^[\s]+(?<cmd>\.[A-Za-z]+)[\s]+(?<value>[0-9]+[0-9]*)[\s]*(?<comment>;[^\n]*)?$";
        Regex Regexp_realtime_cmd_value = new Regex(m_realtime_cmd_value, RegexOptions.Compiled);

        public Assembler(IPrint iprint)
        {
            // Default warning level, passed to every checkHazard call.
            warningLevel = 2;
            m_iprint = iprint;
            m_hazardCheckRegReqLoad = false;
            m_hazardIrqDelaySlot = false;
            m_hazardStall = false;
            hcoreTrace = false;
        }

        public uint warningLevel { get; set; }

        #region generics
        /// <summary>
        /// Words taken by the opcodes: a binary opcode adds its lengthBinary and every other opcode
        /// adds one, label-only ones included, so address gaps from .org are not counted.
        /// </summary>
        public int dataCount
        {
            get
            {
                int count = 0;
                foreach (IOpcode<UInt16> op in m_opcodes)
                {
                    if (op.isBinary)
                    {
                        count += (int)op.lengthBinary;
                    }
                    else
                    {
                        ++count;
                    }
                };
                return count;
            }
        }

        /// <summary>
        /// get the address of the opcode with the highest address (binary -> last entry of binary)
        /// </summary>
        public int lastAddress
        {
            // One past the highest occupied word, e.g. a binary of length 4 at pc 10 gives 14 and
            // an instruction at pc 20 gives 21, so the result is 21.
            get
            {
                int count = 0;
                foreach (IOpcode<UInt16> op in m_opcodes)
                {
                    if (op.isBinary)
                    {
                        count = Math.Max(count, (int)(op.pc + op.lengthBinary));
                    }
                    else
                    {
                        count = Math.Max(count, (int)op.pc + 1);
                    }
                };
                return count;
            }
        }

        /// <summary>
        /// Zero until loadFile has run.
        /// </summary>
        public int lineCount { get { return (m_lines == null ? 0 : m_lines.Count); } }

        public String sourceFileName { get { return m_sourceFileName; } set { m_sourceFileName = value; } }

        public String destFileName { get { return m_destFileName; } set { m_destFileName = value; } }
        #endregion

        #region IPrint interface
        public void print(String txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(String txt)
        {
            m_iprint.dprint(txt);
        }
        #endregion IPrint interface

        #region top level & intialisation
        /// <summary>
        /// Must follow loadFile, since parse walks m_lines; new opcode and label collections mean a
        /// repeated call does not keep results from the previous run.
        /// </summary>
        public bool assemble()
        {
            dprint("assembler: start\n");

            m_opcodes = new List<IOpcode<UInt16>>();
            m_labels = new Labels();

            return parse();
        }

        public bool loadFile()
        {
            bool bRet = true;

            dprint("assembler: load file\n");

            // The reader reports through this assembler and fills a fresh line list by ref; its
            // result is returned unchanged.
            IO.LoadText reader = new IO.LoadText(this);
            m_lines = new List<xcore_tools.Data.Line>();
            bRet = reader.readFile(m_sourceFileName, ref m_lines);
            if (bRet)
            {
                dprint("assembler: " + m_lines.Count() + " Line(s) loaded\n");
            }
            return bRet;
        }

        public bool storeFile(List<storeTypes_t> stypes, uint ilength)
        {
            String sModes = " ";
            foreach(storeTypes_t st in stypes){ sModes += st.ToString()+" "; }
            dprint("assembler: store file(s) mode("+sModes+") length = "+ilength+"\n");
            
            bool bRet = true;

            // Every requested format is written to the same m_destFileName; results are ANDed, so
            // one failing writer gives false but the remaining modes are still written.
            foreach (storeTypes_t mode in stypes)
            {
                switch (mode)
                {
                    case storeTypes_t.st_mif:
                        bRet &= new SaveMif().save(m_destFileName, m_opcodes, ilength);
                        break;
                    case storeTypes_t.st_raw:
                        bRet &= new SaveRaw(this).save(m_destFileName, m_opcodes, ilength);
                        break;
                    case storeTypes_t.st_debug:
                        bRet &= new SaveDebug().save(m_destFileName, m_opcodes, ilength);
                        break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Builds a dense image of length words; words are first gathered by address, so a later
        /// opcode at the same address overwrites an earlier one. Unfilled addresses read 0xFFFF and
        /// data at or beyond length is dropped, e.g. length 4 with one word at pc 1 gives FFFF,
        /// word, FFFF, FFFF.
        /// </summary>
        public UInt16[] getRawData(uint length)
        {
            UInt16[] data = new UInt16[length];
            SortedDictionary<uint, UInt16> dataMem = new SortedDictionary<uint, UInt16>();
            UInt16 opcodeBinary;
            uint pc;

            foreach(IOpcode<UInt16> opcode in m_opcodes)
            {
                // generate runs for every opcode, but its result is stored only for plain opcodes
                // that carry data.
                opcodeBinary = opcode.generate();
                pc = opcode.pc;

                if (opcode.isBinary)
                {
                    for (int i = 0; i < opcode.lengthBinary; ++i)
                    {
                        dataMem[(uint)(pc + i)] = opcode.dataBinary[i];
                    }
                }
                else if (!opcode.noData())
                {
                    dataMem[pc] = opcodeBinary;
                }
            };

            UInt16 val;

            for (uint i = 0; i < length; ++i)
            {
                val = 0xFFFF;

                if (dataMem.ContainsKey(i))
                {
                    val = dataMem[i];
                }

                data[i] = val;
            }

            return data;
        }
        #endregion

        #region asssembling-core
        /// <summary>
        /// Nulling on failure makes the trace methods print nothing, even when some lines had
        /// parsed.
        /// </summary>
        bool parse()
        {
            bool bRet = internal_parse();
            if(! bRet)
            {
                m_opcodes = null;   // clear all opcodes if at least one opcode has failed
            }
            return bRet;
        }

        bool internal_parse()
        {
            dprint("assembler: preprocess\n");
            Preprocessor macroProcessor = new Preprocessor(this);
            macroProcessor.hcoreTrace = hcoreTrace;
            macroProcessor.process(m_lines);
            // Only defines with a value become labels; they are inserted before any line is
            // parsed, so instructions can refer to them.
            foreach (KeyValuePair<string, string> pair in macroProcessor.defines)
            {
                if (pair.Value != "")
                {
                    m_labels.insert(pair.Key, (uint)Tools.extractInteger(pair.Value));
                }
            }

            dprint("assembler: parse/check\n");
            m_pc = 0;
            foreach (xcore_tools.Data.Line line in m_lines)
            {
                try
                {
                    // cmd statements
                    Match m = Regexp_realtime_cmd_value.Match(line.value);
                    if (m.Success)
                    {
                        String cmd = m.Groups["cmd"].Value;
                        String value = m.Groups["value"].Value;

                        // .org is the only accepted dot command; any other throws, and the catch
                        // below reports it with the line and file.
                        if (cmd == ".org")
                        {
                            m_pc = (uint)Tools.extractInteger(value);
                        }
                        else
                        {
                            throw new Exception("illegal command");
                        }
                    }
                    else
                    {
                        Opcode opcode = new Opcode(this);
                        opcode.labelDictonary = m_labels;
                        // A parse failure stops assembling at once.
                        if (!opcode.parse_check(line))
                        {
                            return false;
                        }

                        if (!opcode.isEmpty())
                        {
                            // The pc is set before advancing, so each opcode gets its own start
                            // address. A label-only line takes the current pc without using a
                            // word, so its label names the next instruction, e.g. at pc 5 the
                            // label and the following instruction both get 5 and pc becomes 6.
                            opcode.pc = m_pc;

                            // don't incr pc if only label is contained
                            if (opcode.isBinary)
                            {
                                m_pc += opcode.lengthBinary;
                            }
                            else if (!opcode.onlyLabel())
                            {
                                m_pc++;
                            }

                            // Runs after pc is assigned, so a label on this line is bound to that
                            // address.
                            if (!opcode.setupLabel())
                            {
                                return false;
                            }
                            m_opcodes.Add(opcode);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The first exception ends the whole parse.
                    print("Error '" + e.Message + "' at Line " + line.line + " in File " + line.filename + "\n");
                    return false;
                }
            };

            dprint("assembler: resolve labels\n");
            bool bLabelsResolved = true;
            // Runs only after every line has been parsed, so forward references to labels defined
            // later can resolve. An unresolved opcode does not stop the loop; an exception ends it
            // at once.
            foreach (IOpcode<UInt16> opcode in m_opcodes)
            {
                try
                {
                    if (!opcode.checkResolveImm())
                    {
                        bLabelsResolved = false;
                    }
                }
                catch (Exception e)
                {
                    print("Error '" + e.Message + "' at Line " + ((Opcode)opcode).line.line + " in File " + ((Opcode)opcode).line.filename + "\n");
                    return false;
                }
            }
            if (!bLabelsResolved)
            {
                return false;
            }

            dprint("assembler: check code\n");

            // cleanup list by remove opcodes not being used (no data)
            List<IOpcode<UInt16>> opcodes_cleaned = new List<IOpcode<UInt16>>();
            // Opcodes without data are left out, so each hazard check sees only words placed in
            // memory; m_opcodes itself keeps them.
            for (int i = 0, imax = m_opcodes.Count; i < imax; i++)
            {
                Opcode op = (Opcode)m_opcodes[i];
                if (!op.noData())
                {
                    opcodes_cleaned.Add(op);
                }
            }

            // check code hazards
            for (int pos = 0, max = opcodes_cleaned.Count; pos < max; ++pos)
            {
                Opcode op = (Opcode)opcodes_cleaned[pos];
                string msg;

                // Each opcode gets the whole cleaned list and its own position so it can look at
                // neighbouring instructions. Hazards are only printed and never make assembling
                // fail.
                if (op.checkHazard(warningLevel, opcodes_cleaned, pos, out msg))
                {
                    print(msg + " detected at Line " + op.line.line + " in File " + op.line.filename + "\n");
                }
            }

            // assembling done
            return true;
        }
        #endregion

        #region debug
        public void trace()
        {
            if (m_opcodes != null)
            {
                // Prints nothing after a failed assembly, because m_opcodes is then null.
                foreach (Opcode opcode in m_opcodes)
                {
                    print(opcode.trace(true) + "\n");
                }
            }
        }

        /// <summary>
        /// Passed on to the preprocessor at the start of each parse.
        /// </summary>
        public bool hcoreTrace { get; set; }

        /// <summary>
        /// Counts opcodes per source file, label-only ones included, and prints them sorted by file
        /// name.
        /// </summary>
        public void traceIncludeStats()
        {
            SortedDictionary<String, int> used_files = new SortedDictionary<string, int>();
            if (m_opcodes != null)
            {
                foreach (Opcode opcode in m_opcodes)
                {
                    String fname = opcode.line.filename;

                    if (!used_files.ContainsKey(fname))
                    {
                        used_files[fname] = 1;
                    }
                    else
                    {
                        ++used_files[fname];
                    }
                }
            }

            foreach (var pair in used_files)
            {
                print(String.Format("{0,8} opcodes assembled in source file '{1}'\n", pair.Value, pair.Key));
            }
        }

        public void traceOpcodeStats()
        {
            SortedDictionary<String, int> used_opcodes = new SortedDictionary<string, int>();
            if (m_opcodes != null)
            {
                foreach (Opcode opcode in m_opcodes)
                {
                    String opcName = opcode.opcodeName;

                    // Opcodes with an empty name, such as label-only lines, are left out of the
                    // counts.
                    if (opcName != "")
                    {
                        if (!used_opcodes.ContainsKey(opcName))
                        {
                            used_opcodes[opcName] = 1;
                        }
                        else
                        {
                            ++used_opcodes[opcName];
                        }
                    }
                }
            }
            foreach (var pair in used_opcodes)
            {
                print(String.Format("opcode {0,8} is used {1} times\n", pair.Key, pair.Value));
            }
        }
        #endregion

        #region enums
        /// <summary>
        /// Output formats chosen in storeFile: st_mif is 0, st_raw 1 and st_debug 2.
        /// </summary>
        public enum storeTypes_t : int
        {
            st_mif = 0,
            st_raw,
            st_debug,
        }
        #endregion
    }
}
