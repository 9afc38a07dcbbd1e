/*
 * Forwards the execute stage's result fields (next pc, debug pc, destination register, its data,
 * the write enable and the unlock flag) into the write-back input record. The constructor keeps a
 * print sink and a data cache. reset, print and dprint have empty bodies.
 */
using xcore_tools.Common;
using ucore_emulator.core.components.stages;
using xcore_tools;

namespace ucore_emulator.core.components.stages_hcore
{
    class s5_merge : core.components.stages.IStage, IPrint
    {
        IPrint m_iprint;
        hDCache m_dcache;

        hc_s5_out_s6_in m_out = new hc_s5_out_s6_in();

        public s5_merge(IPrint iprint, hDCache dcache)
        {
            m_iprint = iprint;
            m_dcache = dcache;
        }


        public void reset()
        {
        }

        internal void process(hc_s4_out_s5_in din, out hc_s5_out_s6_in dout)
        {
            dout = m_out;
            dout.pc_out = din.pc_out;
            dout.debug_pc = din.debug_pc;
            dout.rc = din.rc;
            dout.rc_data = din.rc_data;
            dout.rc_unlock = din.rc_unlock;
            dout.rc_we = din.rc_we;
        }

        public void print(string txt)
        {
        }

        public void dprint(string txt)
        {
        }
    }
}
