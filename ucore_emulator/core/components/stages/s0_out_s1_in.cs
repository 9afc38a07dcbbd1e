/*
 * Carries the 16-bit instruction address from S0 to S1, which also serves as the debug program
 * counter; construction runs reset, so a new instance starts at zero.
 */
namespace ucore_emulator.core.components.stages {
    using core;

    /*----------------------------------------------------------------------------
    /* S0: Instruction Address
    /*--------------------------------------------------------------------------*/
    public class s0_out_s1_in : IStageSignals<s0_out_s1_in> {
        public ushort address;

        public s0_out_s1_in() {
            reset();
        }

        /// <summary>
        /// Read-only alias of address, so there is no separate field to keep in step.
        /// </summary>
        public ushort debug_pc {
            get { return address; }
        }

        public void copy(ref s0_out_s1_in dout) {
            dout.address = this.address;
        }

        public string trace() {
            return string.Format("-- S0:\n" +
                                 "Address: {0:X4}\n", this.address);
        }

        public void reset() {
            this.address = 0;
        }
    }
}
