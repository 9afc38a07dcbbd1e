/*
 * Uses the same memory model as SDRAM with a default width of 20, which gives 1,048,576 words and
 * mask 0xFFFFF. A 16-bit access indexes one cell after masking. A 32-bit access uses the
 * even-aligned pair with the upper half first. Reset fills the cells according to the stored clear
 * mode.
 */
using System;
namespace ucore_emulator.core.components.extMemory
{
    // ------------------------------------------------------------------------
    // implementation of sram
    // ------------------------------------------------------------------------
    public class SRAM : IExtMemory, IClocked
    {
        private UInt16[] m_mem;
        private int           m_size;
        private int           m_sizeMask;
        private clearMode_t      m_clearMode;


        // ------------------------------------------------------------------------
        // constructor
        // ------------------------------------------------------------------------
        public SRAM(int width = 20)
        {
            // Example: with width 20, write(0x100003, v) masks to address 3 and overwrites cell 3
            // instead of failing.
            m_size     = 1 << width;
            m_sizeMask = m_size - 1;
            m_mem      = new UInt16[m_size];

            // The first fill uses the default value of m_clearMode, since setClearMode cannot run
            // before the constructor.
            reset();
        }




        // ------------------------------------------------------------------------
        // setClearMode
        // ------------------------------------------------------------------------
        public void setClearMode(clearMode_t mode)
        {
            // Takes effect only when reset runs again; the current contents stay.
            m_clearMode = mode;
        }


        // ------------------------------------------------------------------------
        // write
        // ------------------------------------------------------------------------
        public void write(uint adr, UInt16 value)
        {
            m_mem[adr & m_sizeMask] = value;
        }

        // ------------------------------------------------------------------------
        // read
        // ------------------------------------------------------------------------
        public void read(uint adr, out UInt16 value)
        {
            value = m_mem[adr & m_sizeMask];
        }


        // ------------------------------------------------------------------------
        // 32 bit write
        // ------------------------------------------------------------------------
        public void write(uint adr, uint value)
        {
            // Big-endian word order aligned to an even address, the same as SDRAM.
            m_mem[(adr & ~(uint)0x1) & m_sizeMask] = (UInt16)(value >> 16);
            // Example: write(7, 0x12345678) stores 0x1234 at cell 6 and 0x5678 at cell 7.
            m_mem[((adr & ~(uint)0x1) + 1) & m_sizeMask] = (UInt16)(value);
        }


        // ------------------------------------------------------------------------
        // 32 bit read
        // ------------------------------------------------------------------------
        public void read(uint adr, out uint value)
        {
            // The read aligns to an even address like the write, the same as SDRAM.
            value = (UInt32)(m_mem[((adr & ~(uint)0x1)+1) & m_sizeMask]);
            // Cell 7 gives the low half and cell 6, shifted left by 16, gives the high half, so
            // read(6) after the write above returns 0x12345678.
            value |= (UInt32)(m_mem[(adr & ~(uint)0x1) & m_sizeMask] << 16);
        }


        // ------------------------------------------------------------------------
        // reset
        // ------------------------------------------------------------------------
        public void reset()
        {
            Random r = new Random();
            for (int i = 0; i < m_size; i++)
            {
                if (m_clearMode == clearMode_t.RANDOM)
                {
                    // The cast keeps the low 16 bits, so any value from 0 to 0xFFFF can appear.
                    m_mem[i] = (UInt16)r.Next();
                }
                else
                {
                    // Non-RANDOM modes fill every cell with 0xFFFF.
                    m_mem[i] = 0xffff;
                }
            }
        }

        // ------------------------------------------------------------------------
        // step
        // ------------------------------------------------------------------------
        public void step()
        {
        }

        public int size
        {
            get { return m_size; }
        }
    }
}
