/*
 * Contracts for resettable stages and their signal types, which can reset, trace and copy
 * themselves into a referenced output; the first signal variant also takes a stall flag.
 */
namespace ucore_emulator.core.components.stages
{
    public interface IStage
    {
        void reset();
    }

    public interface IHStageSignals<SELF>
    {
        void reset();
        string trace();

        void copy(ref SELF dout, bool stall);
    }

    public interface IStageSignals<SELF>
    {
        void reset();
        string trace();

        void copy(ref SELF dout);
    }
}
