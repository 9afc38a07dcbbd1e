/*
 * Copies the program counter from the s4/s5 signals into the stage's single reused output object
 * as the address to fetch.
 */
namespace ucore_emulator.core.components.stages
{
    public class s0_prepareFetch : IStage
    {
        s0_out_s1_in m_out = new s0_out_s1_in();
        public void reset()
        {

        }

        public s0_out_s1_in dataOut {get{return m_out;} }
   

        public void process(s4_out_s5_in din,out s0_out_s1_in dout)
        {
            dout =m_out;
            dout.address = din.pc;
        }
    }
}
