/*
 * Contract for memory that is read and written as 16-bit values by address.
 */
namespace ucore_emulator.core.components.memory {
    public interface IMemIO {
        void write(uint adr, ushort value);
        ushort read(uint adr);
        int size { get; }
    }
}
