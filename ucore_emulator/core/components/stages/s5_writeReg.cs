/*
 * Writes back results: when the incoming write enable is set, alu_data_c is stored into the
 * register array passed to the constructor, at index alu_rc masked to 0..7.
 */
namespace ucore_emulator.core.components.stages
{
    public class s5_writeReg : IStage
    {
        ushort[] m_regs;
        s5_out m_out = new s5_out();

        public s5_writeReg(ushort[] regs)
        {
            m_regs = regs;
            reset();
        }

        public void reset()
        {
        }

        public s5_out dataOut
        {
            get { return m_out; }
        }

        public void process(s4_out_s5_in din)
        {
            m_out.debug_pc = din.debug_pc;

            if (din.alu_rc_we)
            {
                m_regs[din.alu_rc & 0x7] = din.alu_data_c;
            }
        }
    }
}
