using System.Collections.Generic;
using xcore_tools;
using System.Linq;
using xcore_tools.Common;
using xcore_tools.Data;
using System;

namespace hcore_assembler_library.Opcode
{
    public class Programm : IPrint
    {
        // all opcodes
        private List<HOpcode> m_opcodes;
        // all labels
        public Labels labels { get; set; }

        // ref for output
        private IPrint m_iprint;

        public Programm(IPrint iprint)
        {
            // save the out
            m_iprint = iprint;

            // create the label container
            labels = new Labels();
            m_opcodes = new List<HOpcode>();
        }

        /// <summary>
        /// Adds a HOpcode to the list
        /// </summary>
        /// <param name="o">HOpcode to add</param>
        public void addOpcode(HOpcode o) {
            m_opcodes.Add(o);
        }

        public void preresolve()
        {
            // Addresses start at this base; each opcode returns the next pc, so preresolve must
            // run before resolve to have label addresses assigned.
            UInt32 pc = 0xdf100000;
            foreach (HOpcode o in m_opcodes)
            {
                pc = o.preresolve(pc);
            }

        }

        public void resolve()
        {
            foreach (HOpcode o in m_opcodes)
            {
                o.resolve();
            }
        }

        /// <summary>
        /// Opcodes whose getData reports no data word are skipped, so the returned list holds only
        /// words that occupy program memory.
        /// </summary>
        public List<UInt32> assembleAndGetData() {

            var data = new List<UInt32>();

            foreach (HOpcode o in m_opcodes)
            {
                bool isData;
                o.assemble();
                UInt32 value = o.getData(out isData);
                if (isData)
                {
                    data.Add(value);
                }
            }
            return data;
        }

        /// <summary>
        /// Assembles all HOpcodes to get soource code and output it.
        /// </summary>
        public void trace(){

            // Assembles again rather than reusing assembleAndGetData, so the listing reflects the
            // current label values even if called on its own.
            foreach (HOpcode o in m_opcodes)
            {
                bool isData;
                o.assemble();
                uint value = o.getData(out isData);
                if (isData)
                {
                    print(string.Format("{0:X8}:{1:X8} => {2}\n",o.getPc(),  value,  o.trace()));
                }
            }

        }

        public void print(string txt)
        {
            m_iprint.print(txt);
        }
        public void dprint(string txt)
        {
            m_iprint.dprint(txt);

        }


        /// <summary>
        /// Add Defines to the labels
        /// </summary>
        /// <param name="defines">Dictionary with all defines; key is the name, value is a String providing a hex, dec or tas (0xdeadbeef) value</param>
        public void addDefines(Dictionary<string, string> defines)
        {
            // A define whose value cannot be converted is dropped with a warning, unless it has no
            // value at all; the remaining defines are still added.
            foreach (KeyValuePair<string, string> entry in defines)
            {
                // get the key
                var key = entry.Key;
                try
                {
                    // convert
                    var intvalue = (uint)( Tools.extractInteger(entry.Value));
                    labels.addLabel(key, intvalue);
                }
                catch (Exception)
                {
                    if (entry.Value != "")
                        print("Warning: define '" + key + "' value '" + entry.Value + "' is no number\n");
                }

            }
        }


        /// <summary>
        /// Checks that Register aren't still locked, if this is the case prints a warning
        /// </summary>
        public void check()
        {
           
            // Only data-producing opcodes are kept so neighbours in the hazard window match the
            // order of words in memory.
            var dataOpcodes = new List<HOpcode>();

            bool isData;

            // build the list 
            foreach (HOpcode o in m_opcodes)
            {
                o.assemble();
                o.getData(out isData);

                if (isData)
                {
                    dataOpcodes.Add(o);
                }
            }

            // get the amount of opcodes (pipeline only in one subsystem)
            int size = dataOpcodes.Count;


            // Check HRAW loop
            // The last opcodes are checked too; past the end there is nothing to compare with.
            for (int x = 0; x < (size-1); x++) {

                // create four entries
                HOpcode s1 = dataOpcodes[x];
                HOpcode s2 = dataOpcodes[x + 1];
                HOpcode s3 = (x + 2 < size) ? dataOpcodes[x + 2] : null;
                HOpcode s4 = (x + 3 < size) ? dataOpcodes[x + 3] : null;

                // check RC lock
                if ((s1.useCAsReg && s1.isRCWE) && !s1.canLockReg)
                {
                    int RC = s1.RC;
                    var ln = s1.opcodeInfo.line;

                    // A line is substituted so the message can still be printed for opcodes
                    // created without source position.
                    if(ln == null)
                    {
                        ln = new Line("unknown","unknown",0);
                    }

                    if (s2.useAAsReg && s2.RA == RC) {
                        print(string.Format("RAW Hazard +1 Cycle RA read r{0} write r{1} at Line {2} in File {3}\n", s2.RA, RC, ln.line, ln.filename));
                    }
                    if (s2.useBAsReg && s2.RB == RC) {
                        print(string.Format("RAW Hazard +1 Cycle RB read r{0} write r{1} at Line {2} in File {3}\n", s2.RB, RC, ln.line, ln.filename));
                    }

                    if (s3 != null && s3.useAAsReg && s3.RA == RC) {
                        print(string.Format("RAW Hazard +2 Cycle RA read r{0} write r{1} at Line {2} in File {3}\n", s3.RA, RC, ln.line, ln.filename));
                    }
                    if (s3 != null && s3.useBAsReg && s3.RB == RC) {
                        print(string.Format("RAW Hazard +2 Cycle RB read r{0} write r{1} at Line {2} in File {3}\n", s3.RB, RC, ln.line, ln.filename));
                    }
                }

                // check Reg lock
                if ((s1.useCAsReg && s1.isRCWE) && (s1.canLockReg))
                {
                    int RC = s1.RC;
                    var ln = s1.opcodeInfo.line;

                    if (ln == null)
                    {
                        ln = new Line("unknown", "unknown", 0);
                    }

                    if (s2.useAAsReg && s2.RA == RC) {
                        print(string.Format("Register Lock Hazard (WAL Wait and Lock) +1 Cycle RA read r{0} write r{1} at Line {2} in File {3}\n", s2.RA, RC, ln.line, ln.filename));
                    }
                    if (s2.useBAsReg && s2.RB == RC) {
                        print(string.Format("Register Lock Hazard (WAL Wait and Lock)  +1 Cycle RB read r{0} write r{1} at Line {2} in File {3}\n", s2.RB, RC, ln.line, ln.filename));
                    }
                }

            }

        }

    }
}
