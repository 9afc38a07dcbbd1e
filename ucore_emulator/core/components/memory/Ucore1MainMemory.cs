/*
 * Flat memory of 2^width 16-bit words; reads and writes mask the address with size-1, so larger
 * addresses wrap instead of throwing.
 */
namespace ucore_emulator.core.components.memory
{
    public class Ucore1MainMemory : IMemIO
    {
        ushort[] m_mem;
        int m_size;
        int m_sizeMask;
        public Ucore1MainMemory(int width = 14)
        {
            // Default width 14 gives 16384 words and mask 0x3FFF, so address 0x4001 hits word 1.
            m_size = 1 << width;
            m_sizeMask = m_size - 1;
            m_mem = new ushort[m_size];
        }

        public void write(uint adr, ushort value)
        {
            m_mem[adr & m_sizeMask] = value;
        }
        public ushort read(uint adr)
        {
            return m_mem[adr & m_sizeMask];
        }
        public int size
        {
            get { return m_size; }
        }
    }
}
