/*
 * Contract for clocked components that can be reset and advanced one step at a time.
 */
namespace ucore_emulator.core.components {
    public interface IClocked {
        void reset();
        void step();
    }
}
