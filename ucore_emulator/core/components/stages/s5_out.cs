/*
 * Holds only the debug program counter leaving S5; construction and reset set it to zero, and
 * trace returns an empty string.
 */
namespace ucore_emulator.core.components.stages {
    using core;

    public class s5_out : IStageSignals<s5_out> {
        public ushort debug_pc;

        public s5_out() {
            reset();
        }

        public void copy(ref s5_out dout) {
            dout.debug_pc = debug_pc;
        }

        public string trace() {
            return "";
        }

        public void reset() {
            debug_pc = 0;
        }
    }
}
