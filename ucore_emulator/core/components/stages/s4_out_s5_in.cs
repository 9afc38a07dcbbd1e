/*
 * Carries results from S4 toward S5: the ALU result with its destination register and
 * write-enable, a memory address, data and write-enable, the pc, the opcode and the debug program
 * counter. copy moves all nine fields into the target, and the constructor runs reset.
 */
namespace ucore_emulator.core.components.stages {
    using System;
    using core;

    /*----------------------------------------------------------------------------
    /* S4: Memory RW
    /*--------------------------------------------------------------------------*/
    public class s4_out_s5_in : IStageSignals<s4_out_s5_in> {
        // register file
        public int      alu_rc;
        public opcode_t opcode;    // for really late WB assertion
        public ushort   pc;
        public ushort   alu_data_c; 
        // memory block
        public ushort   mem_data;
        public ushort   mem_address;
        public bool     mem_we;
        public bool     alu_rc_we;

        public ushort   debug_pc;

        public s4_out_s5_in() {
            reset();
        }

        public void copy(ref s4_out_s5_in dout) {
            dout.pc         = this.pc;
            dout.alu_data_c = this.alu_data_c;
            dout.alu_rc     = this.alu_rc;
            dout.mem_data   = this.mem_data;
            dout.mem_address = this.mem_address;
            dout.mem_we = this.mem_we;
            dout.alu_rc_we = this.alu_rc_we;
            dout.opcode = this.opcode;

            dout.debug_pc = debug_pc;
        }

        /// <summary>
        /// Shows the destination index as rd in decimal and the ALU result as rdc in hex; opcode
        /// and debug_pc are not printed.
        /// </summary>
        public string trace() {
            return string.Format("-- S4:\n" +
                                 "pc: {0:X4}\n" +
                                 "rd: {1}\n" +
                                 "rdc: {2:X4}\n" +
                                 "rdc_we: {3:X4}\n" +
                                 "mem_data: {4:X4}\n" +
                                 "mem_adr: {5:X4}\n" +
                                 "mem_we: {6}\n"
                                 ,this.pc, this.alu_rc, this.alu_data_c, this.alu_rc_we, this.mem_data, this.mem_address, this.mem_we);
        }

        /// <summary>
        /// Zeroes pc and debug_pc and turns off both write-enables, while the data, address,
        /// destination and opcode fields keep their values.
        /// </summary>
        public void reset() {
            // The chained assignment sets pc to zero first and then copies that zero into
            // debug_pc.
            debug_pc = pc = 0;
            this.alu_rc_we = false;
            this.mem_we    = false;
        }
    }
}
