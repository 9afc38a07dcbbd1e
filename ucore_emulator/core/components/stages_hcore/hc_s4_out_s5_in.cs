/*
 * Latch from stage 4 to stage 5 carrying rc_data for register rc with its write-enable and unlock
 * flags, the roffset values, and pc_out.
 */
using ucore_emulator.core.components.stages;


namespace ucore_emulator.core.components.stages_hcore
{
    public class hc_s4_out_s5_in : IHStageSignals<hc_s4_out_s5_in>
    {
        public uint rc_data;
        public uint rc;
        public bool rc_we;
        public bool rc_unlock;
        public uint roffset;
        public uint en_roffset_num;
        public bool en_roffset_data;
        public bool en_roffset_en;
        public uint pc_out;
        public uint debug_pc;

        public hc_s4_out_s5_in()
        {
            reset();
        }

        /// <summary>
        /// Reset sets pc_out to 0xD0000000, the same value stage 0 resets its address to, and
        /// clears rc_we and rc_unlock; rc_data, rc and the en_roffset fields keep what they had.
        /// </summary>
        public void reset()
        {
            this.pc_out = 0xD0000000;
            this.roffset = 0;
            this.rc_we = false;
            this.rc_unlock = false;
        }

        public string trace()
        {
            return "-- S4:\n";
        }

        /// <summary>
        /// The rc and roffset fields are copied even during a stall; only pc_out and debug_pc are
        /// held.
        /// </summary>
        public void copy(ref hc_s4_out_s5_in dout, bool stall) //copies all registers to the next stage
        {
            dout.rc_data = this.rc_data;
            dout.rc = this.rc;
            dout.rc_we = this.rc_we;
            dout.rc_unlock = this.rc_unlock;
            dout.roffset = this.roffset;
            dout.en_roffset_num = this.en_roffset_num;
            dout.en_roffset_data = this.en_roffset_data;
            dout.en_roffset_en = this.en_roffset_en;
            if(!stall)
            {
                dout.pc_out = this.pc_out;
                dout.debug_pc = this.debug_pc;
            } 
        }
    }
}
