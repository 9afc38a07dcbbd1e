/*
 * Latch from stage 3 to stage 4 carrying ra_data and rb_data alongside instruction fields that
 * stage 3 passes through under _out names.
 */
using ucore_emulator.core.components.stages;


namespace ucore_emulator.core.components.stages_hcore
{
    public class hc_s3_out_s4_in : IHStageSignals<hc_s3_out_s4_in>
    {
        public uint rc_through_out;
        public bool rc_we_through_out;
        public uint imm_out;
        public bool a_as_reg_out;
        public bool b_as_reg_out;
        public bool c_as_reg_out;
        public hcondition_t condition_out;
        public hopcode_t opcode_out;
        public uint ra_data;
        public uint rb_data;
        public uint debug_pc;

        public hc_s3_out_s4_in()
        {
            reset();
        }

        /// <summary>
        /// Only opcode and condition are reset; the remaining fields start at the C# defaults of
        /// zero and false and keep their last values on any later reset.
        /// </summary>
        public void reset()
        {
            this.opcode_out = hopcode_t.hope_nop;
            this.condition_out = hcondition_t.hcc_never;
        }

        public string trace()
        {
            return "-- S3:\n";
        }

        /// <summary>
        /// A stall holds the whole stage 4 input, unlike the later latches, which keep copying
        /// their rc fields.
        /// </summary>
        public void copy(ref hc_s3_out_s4_in dout, bool stall) //copies all registers to the next stage
        {
            if (!stall)
            {
                dout.rc_through_out = rc_through_out;
                dout.rc_we_through_out = rc_we_through_out;
                dout.imm_out = imm_out;
                dout.a_as_reg_out = a_as_reg_out;
                dout.b_as_reg_out = b_as_reg_out;
                dout.c_as_reg_out = c_as_reg_out;
                dout.condition_out = condition_out;
                dout.opcode_out = opcode_out;
                dout.ra_data = ra_data;
                dout.rb_data = rb_data;
                dout.debug_pc = debug_pc;
            }
        }
    }
}
