/*
 * Fetches the instruction word at the program counter from stage 4's output, reading it over the
 * external bus into this stage's output along with its address. When reset is true, the output
 * keeps its previous contents.
 */
using ucore_emulator.core.components;
using ucore_emulator.core.components.stages;
using ucore_emulator.core.components.stages_hcore;

namespace ucore_emulator.core.stages_hcore
{
    class s0_fetch : IStage
    {
        ext_bus m_bus;
        hc_s0_out_s1_in m_out = new hc_s0_out_s1_in();

        public s0_fetch(ext_bus bus)
        {
            m_bus = bus;
        }

        public void reset()
        {
        }

        public hc_s0_out_s1_in dataOut
        {
            get { return m_out; }
        }

        internal void process(hc_s4_out_s5_in din, out hc_s0_out_s1_in dout, bool reset)
        {
            dout = m_out;
            if (!reset)
            {
                dout.address = din.pc_out;
                m_bus.read(din.pc_out, out dout.data);
            }
        }
    }
}
