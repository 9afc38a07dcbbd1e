/*
 * Holds the address and data passed from stage 0 to stage 1 of the HCore pipeline; copy moves them
 * into the next latch unless the pipeline is stalled.
 */
using ucore_emulator.core.components.stages;


namespace ucore_emulator.core.components.stages_hcore
{
    public class hc_s0_out_s1_in : IHStageSignals<hc_s0_out_s1_in>
    {
        public uint address;
        public uint data;

        public hc_s0_out_s1_in()
        {
            reset();
        }

        public uint debug_pc
        {
            get { return address; }
        }

        /// <summary>
        /// On stall the destination keeps its old values, so stage 1 sees the same address again.
        /// </summary>
        public void copy(ref hc_s0_out_s1_in dout, bool stall) //copies all registers to the next stage
        {
            if (!stall)
            {
                dout.address = this.address;
                dout.data = this.data;
            }
        }
        public string trace()
        {
            return string.Format(
                 "-- S0:\nAddress: {0:X8} Data: {1:X8}\n",
                 this.address, this.data
                 );
        }
        public void reset()
        {
            this.address = 0xD0000000; //reset address
            this.data = 0xFFFFFFFF; //empty (no s0 stage in HCore)
        }
    }
}
