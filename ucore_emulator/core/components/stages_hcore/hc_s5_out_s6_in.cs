/*
 * Latch from stage 5 to stage 6 carrying rc_data, its register number and flags, and pc_out.
 */
using ucore_emulator.core.components.stages;


namespace ucore_emulator.core.components.stages_hcore
{
    public class hc_s5_out_s6_in : IHStageSignals<hc_s5_out_s6_in>
    {
        public uint rc_data;
        public uint rc;
        public bool rc_we;
        public bool rc_unlock;
        public uint pc_out;
        public uint debug_pc;

        public hc_s5_out_s6_in()
        {
            reset();
        }

        /// <summary>
        /// Only pc_out is reset; rc_we and rc_unlock keep their previous values.
        /// </summary>
        public void reset()
        {
            this.pc_out = 0xD0000000;
        }

        public string trace()
        {
            return "-- S5:\n";
        }

        /// <summary>
        /// As in the stage 4 latch, the rc fields pass through even when stalled, while pc_out and
        /// debug_pc hold.
        /// </summary>
        public void copy(ref hc_s5_out_s6_in dout, bool stall) //copies all registers to the next stage
        {
            dout.rc_data = this.rc_data;
            dout.rc = this.rc;
            dout.rc_we = this.rc_we;
            dout.rc_unlock = this.rc_unlock;
            if(!stall)
            {
                dout.pc_out = this.pc_out;
                dout.debug_pc = this.debug_pc;
            }
            
        }
    }
}
