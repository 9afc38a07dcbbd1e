/*
 * Contract for external memory addressed in 16-bit or 32-bit values, with a selectable clear mode
 * and a size.
 */
namespace ucore_emulator.core.components.extMemory {
    public interface IExtMemory {
        void write(uint adr, ushort value);
        void read(uint adr, out ushort value);

        void write(uint adr, uint value);
        void read(uint adr, out uint value);

        void setClearMode(clearMode_t mode);

        int size { get; }
    }

    public enum clearMode_t {
        RANDOM, FILL_ffff
    }
}
