/*
 * Final pipeline latch with no fields: copy and reset do nothing, and trace prints only the S6
 * header.
 */
using ucore_emulator.core.components.stages;


namespace ucore_emulator.core.components.stages_hcore
{
    public class hc_s6_out : IHStageSignals<hc_s6_out>
    {
        public hc_s6_out()
        {
            reset();
        }

        public void copy(ref hc_s6_out dout, bool stall) //copies all registers to the next stage
        {

        }

        public string trace()
        {
            return "-- S6:\n";
        }
        public void reset()
        {

        }

    }
}
