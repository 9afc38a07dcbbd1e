/*
 * Carries what S3 hands to S4: the opcode, two register-file outputs, a memory read value, the
 * destination register with its write-enable, an interrupt flag, an immediate and the debug
 * program counter. copy transfers every field, while trace prints only some of them.
 */
namespace ucore_emulator.core.components.stages {
    using core;

    /*----------------------------------------------------------------------------
    /* S3: ALU
    /*--------------------------------------------------------------------------*/
    public class s3_out_s4_in : IStageSignals<s3_out_s4_in> {
        // register file
        public int      reg_rc;
        public opcode_t opcode;
        public ushort   reg_data_a;    // output from reg file
        public ushort   reg_data_b;    // output from reg file
        // memory block
        public ushort   mem_q;         // ram query
        public bool     reg_rc_we;

        public bool     irq;
        public ushort   debug_pc;
        /// <summary>
        /// copy transfers simm, but reset never touches it and trace does not print it, so it keeps
        /// whatever value was last written.
        /// </summary>
        public ushort   simm;   // simple imm (concat imm)

        public s3_out_s4_in() {
            reset();
        }

        public void copy(ref s3_out_s4_in dout) {
            dout.opcode     = this.opcode;
            dout.reg_data_a = this.reg_data_a;
            dout.reg_data_b = this.reg_data_b;
            dout.mem_q      = this.mem_q;
            dout.reg_rc_we  = this.reg_rc_we;
            dout.reg_rc     = this.reg_rc;
            dout.simm       = this.simm;

            dout.irq        = this.irq;
            dout.debug_pc   = this.debug_pc;

        }

        public string trace() {
            // The rdc line prints reg_rc, the destination register index, in hex rather than any
            // data value; simm, irq and debug_pc are left out.
            return string.Format("-- S3:\n" +
                                 "Opcode: {0}\n" +
                                 "rda: {1:X4}\n" +
                                 "rdb: {2:X4}\n" +
                                 "rdc: {3:X4}\n" +
                                 "rdc_we: {4:X4}\n" +
                                 "mem_q: {5:X4}\n"
                                 , this.opcode.ToString(), this.reg_data_a, this.reg_data_b, this.reg_rc, this.reg_rc_we, this.mem_q);


        }

        /// <summary>
        /// Only the opcode, write-enable, interrupt flag and debug_pc are cleared. reg_data_a,
        /// reg_data_b, mem_q, reg_rc and simm keep their previous values, which start at zero after
        /// construction.
        /// </summary>
        public void reset() {
            this.opcode     = opcode_t.ope_nop;
            this.reg_rc_we  = false;
            this.irq        = false;
            this.debug_pc   = 0;
        }
    }

    
}
