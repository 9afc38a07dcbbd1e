/*
 * Carries the decoded instruction from S2 to S3: the opcode, three register indices with a
 * write-enable for rc, an immediate with its flag, and the debug program counter. copy moves all
 * eight fields into the target, and the constructor runs reset.
 */
namespace ucore_emulator.core.components.stages {
    using core;

    /*----------------------------------------------------------------------------
    /* S2: Register file (read), data forwarding
    /*--------------------------------------------------------------------------*/
    public class s2_out_s3_in : IStageSignals<s2_out_s3_in> {
        public opcode_t decode_opcode;
        public int      decode_ra;
        public int      decode_rb;
        public int      decode_rc;
        public bool     decode_rc_we;
        public bool     decode_imm_a;
        public ushort   decode_imm;
        public ushort   debug_pc;

        public s2_out_s3_in() {
            reset();
        }

        /// <summary>
        /// Each field is assigned into the existing target object, so the two instances stay
        /// independent afterwards.
        /// </summary>
        public void copy(ref s2_out_s3_in dout) {
            dout.decode_opcode = this.decode_opcode;
            dout.decode_ra     = this.decode_ra;
            dout.decode_rb     = this.decode_rb;
            dout.decode_rc     = this.decode_rc;
            dout.decode_rc_we  = this.decode_rc_we;
            dout.decode_imm_a  = this.decode_imm_a;
            dout.decode_imm    = this.decode_imm;
            dout.debug_pc      = this.debug_pc;

        }

        /// <summary>
        /// Prints imm as four hex digits and the register indices in decimal; debug_pc is not
        /// shown.
        /// </summary>
        public string trace() {
            return string.Format("-- S2:\n" +
                                 "Opcode: {0}\n" +
                                 "ra: {1}\n" +
                                 "rb: {2}\n" +
                                 "rc: {3}\n" +
                                 "rc_we: {4}\n" +
                                 "imm_a: {5}\n" +
                                 "imm: {6:X4}\n", this.decode_opcode.ToString(), this.decode_ra, this.decode_rb, this.decode_rc, this.decode_rc_we, this.decode_imm_a, this.decode_imm);
        }

        /// <summary>
        /// Only the opcode, rc_we and debug_pc are cleared. The register indices, imm_a and imm
        /// keep their previous values, and after construction they hold the C# defaults of zero and
        /// false.
        /// </summary>
        public void reset() {
            this.decode_opcode = opcode_t.ope_nop;
            this.decode_rc_we  = false;
            this.debug_pc = 0;
        }
    }
}
