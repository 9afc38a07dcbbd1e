/*
 * Contract for receivers that are notified of a vertical blank.
 */
namespace ucore_emulator.core.components.video {
    public interface IVideoEvent {
        void verticalBlank();
    }
}
