/*
 * Emulates a flash array of 16-bit cells, filled with 0xffff at construction, that throws on every
 * write while write protection is on, which is the initial state. Addresses wrap by masking with
 * size minus one. The 32-bit accessors treat the address as a pair index and keep the high half in
 * the even cell.
 */
using System;

namespace ucore_emulator.core.components.extMemory
{
    public class Flash : IExtMemory, IClocked
    {
        private int m_size;
        private int m_sizeMask;
        private bool m_writeProtection;

        private ushort[] m_flash;

        /// <summary>
        /// width sets the cell count as a power of two: the default 22 gives 4,194,304 cells and
        /// mask 0x3FFFFF.
        /// </summary>
        public Flash(int width = 22)
        {
            m_size = 1 << width;
            m_sizeMask = m_size - 1;

            m_writeProtection = true;

            m_flash = new ushort[m_size];

            for (int loop = 0; loop < m_size; loop++)
            {
                m_flash[loop] = 0xffff;
            }

            reset();
        }

        /// <summary>
        /// The mode is ignored; cell contents are left unchanged.
        /// </summary>
        public void setClearMode(clearMode_t mode)
        {
        }

        public bool writeProtection
        {
            get { return m_writeProtection; }
            set { m_writeProtection = value; }
        }

        public void write(uint adr, ushort value)
        {
            if (writeProtection)
            {
                throw (new Exception(String.Format("Flash: illegal write access to ${0:X8} <= ${1:X4}", adr, value)));
            }

            m_flash[adr & m_sizeMask] = value;
        }

        public void read(uint adr, out ushort value)
        {
            value = m_flash[adr & m_sizeMask];
        }

        public void write(uint adr, uint value)
        {
            if (writeProtection)
            {
                throw (new Exception(String.Format("Flash: illegal write access to ${0:X8} <= ${1:X8}", adr, value)));
            }

            // Example: adr 3 with value 0x12345678 stores 0x1234 in cell 6 and 0x5678 in cell 7,
            // after masking.
            m_flash[(adr * 2) & m_sizeMask] = (ushort)(value >> 16);
            m_flash[(adr * 2 + 1) & m_sizeMask] = (ushort)(value);
        }

        public void read(uint adr, out uint value)
        {
            // Reverses the pairing used by the 32-bit write, so reads of erased cells give
            // 0xFFFFFFFF.
            value = m_flash[(adr * 2 + 1) & m_sizeMask];
            value |= ((uint)m_flash[(adr * 2) & m_sizeMask]) << 16;
        }

        #region IClocked Members

        /// <summary>
        /// Empty, so a reset keeps the cell contents and the protection setting.
        /// </summary>
        public void reset()
        {
        }

        public void step()
        {
        }

        #endregion

        #region IExtMemory Members

        public int size
        {
            get { return m_size; }
        }

        #endregion
    }
}
