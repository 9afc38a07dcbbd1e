/*
 * Models a word-addressed memory of 2^width 16-bit cells behind the external bus. Every access
 * masks the address with size minus one, so out-of-range addresses wrap instead of throwing. A
 * 32-bit access splits its value across an even-aligned word pair, upper half first. Cells are
 * filled at construction and by reset according to the clear mode, which applies only at the next
 * reset.
 */
using System;

namespace ucore_emulator.core.components.extMemory
{
    // ------------------------------------------------------------------------
    // implementation of sdram
    // ------------------------------------------------------------------------
    public class SDRAM : IExtMemory, IClocked
    {
        private UInt16[] m_mem;
        private int           m_size;
        private int           m_sizeMask;
        private clearMode_t      m_clearMode;


        // ------------------------------------------------------------------------
        // constructor
        // ------------------------------------------------------------------------
        public SDRAM(int width = 26)
        {
            // Example: width 26 gives 67,108,864 words and mask 0x3FFFFFF, so address 0x4000005
            // maps to cell 5.
            m_size = 1 << width;
            m_sizeMask = m_size - 1;
            m_mem = new UInt16[m_size];

            // Runs before any setClearMode call can happen, so the first fill uses the default
            // value of m_clearMode.
            reset();
        }




        // ------------------------------------------------------------------------
        // setClearMode
        // ------------------------------------------------------------------------
        public void setClearMode(clearMode_t mode)
        {
            // Stores the mode only; the contents change on the next reset call.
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
            // 32-bit writes are big-endian across two words, aligned to an even address like the
            // 32-bit read.
            m_mem[(adr & ~(uint)0x1) & m_sizeMask] = (UInt16)(value >> 16);
            // Example: write(0x1235, 0xAABBCCDD) clears bit 0 and stores 0xAABB at 0x1234 and
            // 0xCCDD at 0x1235. Then read(0x1234) or read(0x1235) returns 0xAABBCCDD.
            m_mem[((adr & ~(uint)0x1) + 1) & m_sizeMask] = (UInt16)(value);
        }


        // ------------------------------------------------------------------------
        // 32 bit read
        // ------------------------------------------------------------------------
        public void read(uint adr, out uint value)
        {
            // 32-bit reads clear bit 0 first, as 32-bit writes do.
            value = (UInt32)(m_mem[((adr & ~(uint)0x1)+1) & m_sizeMask]);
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
                    // The cast keeps only the low 16 bits of the non-negative Next result.
                    m_mem[i] = (UInt16)r.Next();
                }
                else
                {
                    // Any mode other than RANDOM fills every cell with 0xFFFF.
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
