/*
 * Holds five 16-bit SD card clock settings behind read-write properties and restores them to fixed
 * values in reset, which the constructor calls. Its IClocked step does nothing.
 */
namespace ucore_emulator.core.components.extMemory.SDCard
{
    public class SDClk : IClocked
    {
        private ushort m_prg_clk_msk;
        private ushort m_prg_clk_edge_cmp_down;
        private ushort m_prg_clk_edge_cmp_up;
        private ushort m_prg_clk_write_edge_cmp;
        private ushort m_prg_clk_read_edge_cmp;

        public SDClk()
        {
            reset();
        }



        /// <summary>
        /// Each property is a plain pass-through to its field with no range check, so any ushort is
        /// stored as given until reset overwrites it.
        /// </summary>
        public ushort prg_clk_msk
        {
            get
            {
                return m_prg_clk_msk;
            }
            set
            {
                m_prg_clk_msk = value;
            }
        }
        public ushort prg_clk_edge_cmp_down
        {
            get
            {
                return m_prg_clk_edge_cmp_down;
            }
            set
            {
                m_prg_clk_edge_cmp_down = value;
            }
        }
        public ushort prg_clk_edge_cmp_up
        {
            get
            {
                return m_prg_clk_edge_cmp_up;
            }
            set
            {
                m_prg_clk_edge_cmp_up = value;
            }
        }
        public ushort prg_clk_write_edge_cmp
        {
            get
            {
                return m_prg_clk_write_edge_cmp;
            }
            set
            {
                m_prg_clk_write_edge_cmp = value;
            }
        }
        public ushort prg_clk_read_edge_cmp
        {
            get
            {
                return m_prg_clk_read_edge_cmp;
            }
            set
            {
                m_prg_clk_read_edge_cmp = value;
            }
        }





        public void reset()
        {
            // 511 is 0x1FF, the nine low bits set, and the other four values all fall within 0 to
            // 511.
            prg_clk_msk = 511;
            prg_clk_edge_cmp_down = 0;
            prg_clk_edge_cmp_up = 256;
            prg_clk_write_edge_cmp = 128;
            prg_clk_read_edge_cmp = 447;
        }

        /// <summary>
        /// Empty, so stepping never changes any setting; only the setters and reset do.
        /// </summary>
        public void step()
        {
        }
    }
}
