/*
 * Passes the fetched instruction word to decode unchanged, carrying the fetch address alongside as
 * debug_pc, which s2_decode and s3_readReg copy forward.
 */
using ucore_emulator.core.components.stages;
using ucore_emulator.core.components.stages_hcore;
using xcore_tools.Common;

namespace ucore_emulator.core.stages_hcore
{
    class s1_score : IStage
    {
        hc_s1_out_s2_in m_out = new hc_s1_out_s2_in();

        public void reset()
        {
        }

        public hc_s1_out_s2_in dataOut
        {
            get { return m_out; }
        }

        internal void process(hc_s0_out_s1_in din, out hc_s1_out_s2_in dout)
        {
            dout = m_out;
            dout.data_in = din.data;
            dout.debug_pc = din.address;
        }
    }
}
