/*
 * Keeps a list of address ranges marked read-only, configured through 16-bit register writes:
 * selectors 0 to 3 build the 32-bit start and stop values from halves, and selector 4 clears
 * and/or appends the current pair; other selectors are ignored.
 */
using System.Collections.Generic;
using xcore_tools;

namespace ucore_emulator.core.components.stages.execute_extensions
{
    public class emulator_special : IPrint, IStage
    {

        IPrint m_iprint;
        uint readOnlyStart;
        uint readOnlyStop;
        public List<KeyValuePair<uint, uint>> m_readOnlyMap = new List<KeyValuePair<uint, uint>>();

        public emulator_special(IPrint iprint) {
            m_iprint = iprint;
        }

        public void setData(ushort sel, ushort data)
        {
            switch(sel)
            {
                // Halves can be written in either order; data 0x1234 to selector 1 then 0x5678 to
                // selector 0 gives start 0x12345678.
                case 0x00 : readOnlyStart = (readOnlyStart & 0xffff0000) | data; break;
                case 0x01 : readOnlyStart = (readOnlyStart & 0x0000ffff) | (uint)data << 16; break;
                case 0x02: readOnlyStop = (readOnlyStop & 0xffff0000) | data; break;
                case 0x03: readOnlyStop = (readOnlyStop & 0x0000ffff) | (uint)data << 16; break;

                case 0x04: 
                    // Bit 1 clears before bit 0 appends, so data 3 leaves exactly the current
                    // range in the list.
                    if(((data & 0x2) != 0))
                        m_readOnlyMap.Clear();
                    if ((data & 1) != 0)
                    {
                        KeyValuePair<uint, uint> p = new KeyValuePair<uint, uint>(readOnlyStart, readOnlyStop);
                        m_readOnlyMap.Add(p);
                    }
                    break;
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
        /// Clears the list but keeps the start and stop registers.
        /// </summary>
        public void reset()
        {
            m_readOnlyMap.Clear();
        }
    }


}
