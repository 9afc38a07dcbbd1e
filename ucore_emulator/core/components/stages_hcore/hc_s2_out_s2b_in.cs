/*
 * Latch from stage 2 to stage 2b holding the instruction fields: three register numbers, the rc
 * write-enable and lock flags, an immediate, the per-operand as_reg flags, a condition and an
 * opcode. reset, trace and copy all work over this same set of fields.
 */
using ucore_emulator.core.components.stages;


namespace ucore_emulator.core.components.stages_hcore
{
    public class hc_s2_out_s2b_in : IHStageSignals<hc_s2_out_s2b_in>
    {
        public uint ra;
        public uint rb;
        public uint rc;
        public bool rc_we;
        public bool rc_lock;
        public uint imm;
        public bool a_as_reg;
        public bool b_as_reg;
        public bool c_as_reg;
        public hcondition_t condition;
        public hopcode_t opcode;
        public uint debug_pc;

        public hc_s2_out_s2b_in()
        {
            reset();
        }

        public void reset()
        {
            this.ra = 0;
            this.rb = 0;
            this.rc = 0;
            this.rc_we = false;
            this.rc_lock = false;
            this.imm = 0;
            this.a_as_reg = false;
            this.b_as_reg = false;
            this.c_as_reg = false;
            this.condition = hcondition_t.hcc_never;
            this.opcode = hopcode_t.hope_nop;
            this.debug_pc = 0;
        }

        /// <summary>
        /// Register numbers and imm print in decimal. The as_reg flags print as casr, basr, aasr in
        /// c, b, a order, and rc_lock and debug_pc are left out.
        /// </summary>
        public string trace()
        {
            return string.Format(
                 "-- S2:\nOpcode: {0}\n cc: {1} ra: {2}\n" +
                 "rb: {3}\nrc: {4}\nrc_we: {5}\nimm: {6}\n " +
                 "casr {7}\nbasr {8}\naasr {9}\n\n",
                 this.opcode.ToString(), this.condition.ToString(), this.ra,
                 this.rb, this.rc, this.rc_we, this.imm,
                 this.c_as_reg, this.b_as_reg, this.a_as_reg);
        }

        /// <summary>
        /// Every field is copied, so this latch and the stage 2b latch stay field-for-field equal;
        /// on stall nothing is written and stage 2b keeps its previous instruction.
        /// </summary>
        public void copy(ref hc_s2_out_s2b_in dout, bool stall) //copies all registers to the next stage
        {
            if (!stall)
            {
                dout.ra = ra;
                dout.rb = rb;
                dout.rc = rc;
                dout.rc_we = rc_we;
                dout.rc_lock = rc_lock;
                dout.imm = imm;
                dout.a_as_reg = a_as_reg;
                dout.b_as_reg = b_as_reg;
                dout.c_as_reg = c_as_reg;
                dout.condition = condition;
                dout.opcode = opcode;
                dout.debug_pc = debug_pc;
            }
        }
    }
}
