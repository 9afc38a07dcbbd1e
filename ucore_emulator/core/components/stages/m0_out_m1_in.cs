/*
 * Holds the one 16-bit address handed from M0 to M1; the constructor runs reset, so a new instance
 * starts at address zero.
 */
namespace ucore_emulator.core.components.stages {
    using core;

    /*----------------------------------------------------------------------------
    /* M0: Instruction Decode
    /*--------------------------------------------------------------------------*/
    public class m0_out_m1_in : IStageSignals<m0_out_m1_in> {
        public ushort address;

        public m0_out_m1_in() {
            reset();
        }

        /// <summary>
        /// Assigns into the given object instead of replacing it, so the caller's instance keeps
        /// its identity.
        /// </summary>
        public void copy(ref m0_out_m1_in dout) {
            dout.address = address;
        }

        public string trace() {
            return string.Format("-- M0:\n" +
                                 "Address: {0:X4}\n", this.address);
        }

        public void reset() {
            this.address = 0;
        }

    }
}
