/*
 * Latch from stage 1 to stage 2 carrying one data word and a debug program counter, copied forward
 * unless stalled.
 */
using ucore_emulator.core.components.stages;


namespace ucore_emulator.core.components.stages_hcore
{
    public class hc_s1_out_s2_in : IHStageSignals<hc_s1_out_s2_in>
    {
        public uint data_in;
        public uint debug_pc;

        public hc_s1_out_s2_in()
        {
            reset();
        }

        public void copy(ref hc_s1_out_s2_in dout, bool stall) //copies all registers to the next stage
        {
            if (!stall)
            {
                dout.data_in = this.data_in;
                dout.debug_pc = this.debug_pc;
            }
        }
        /// <summary>
        /// Trace shows only the data word; debug_pc is not printed.
        /// </summary>
        public string trace()
        {
            return string.Format(
                 "-- S1:\nData: {0:X8}\n",
                 this.data_in
                 );
        }
        public void reset()
        {
            // Reset gives the same all-ones data value that the stage 0 latch uses on reset.
            this.data_in = 0xFFFFFFFF;
            this.debug_pc = 0x0;
        }
    }
}
