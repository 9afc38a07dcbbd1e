/*
 * Memory stages: m0 forwards the memory address from the s4/s5 signals, and m1 issues any pending
 * store from those signals before loading from m0's address.
 */
using ucore_emulator.core.components.stages.execute_extensions;

namespace ucore_emulator.core.components.stages
{
    class m0_prepareLoad : IStage
    {
        m0_out_m1_in m_out = new m0_out_m1_in();
        public void reset()
        {

        }


        public void process(s4_out_s5_in din, out m0_out_m1_in dout)
        {
            dout = m_out;
            dout.address = din.mem_address;
        }
    }

    class m1_load : IStage
    {

        ucore_bus m_bus;
        public void reset()
        {
        }

        public m1_load(ucore_bus bus)
        {
            m_bus = bus; 
        }


        public void process(m0_out_m1_in din, out ushort dout,s4_out_s5_in dinAlu)
        {
            // The store takes address and data from dinAlu, the load takes din.address, and the
            // store is issued first.
            if(dinAlu.mem_we) m_bus.write(dinAlu.mem_address, dinAlu.mem_data);
            dout = m_bus.read(din.address);
        }
    }


}
