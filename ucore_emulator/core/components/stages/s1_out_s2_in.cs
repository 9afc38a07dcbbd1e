/*
 * Carries the fetched 16-bit word and its debug program counter from S1 to S2; copy transfers both
 * fields, but trace prints only the data word.
 */
namespace ucore_emulator.core.components.stages {
    using core;

    /*----------------------------------------------------------------------------
    /* S1: Instruction Decode
    /*--------------------------------------------------------------------------*/
    public class s1_out_s2_in : IStageSignals<s1_out_s2_in> {
        public ushort data_in;
        public ushort debug_pc;

        public s1_out_s2_in() {
            reset();
        }

        public void copy(ref s1_out_s2_in dout) {
            dout.data_in = data_in;
            dout.debug_pc = debug_pc;
        }

        public string trace() {
            return string.Format("-- S1:\n" +
                                 "Data: {0:X4}\n", this.data_in);
        }

        public void reset() {
            // A new or reset instance holds 0xFFFF here rather than zero, while debug_pc goes to
            // zero.
            this.data_in = 0xFFFF;
            this.debug_pc = 0;
        }
    }
}
