/*
 * Routes the core's ushort memory accesses by address bit 15. When the bit is clear the access
 * goes to main memory; when it is set it goes to the control memory. The control memory also
 * receives the core references and is the only part clocked by step. size is the sum of both
 * parts.
 */
using ucore_emulator.core.components.memory;
using ucore_emulator.core.components.video;
using xcore_tools;
using ucore_emulator.core.components.memory.ctrl;

namespace ucore_emulator.core.components
{
    public class ucore_bus : IClocked, IMemIO
    {
        Ucore1MainMemory                    m_mainMem;
        CtrlMemory                     m_ctrlMem;

        public ucore_bus(BoardCtrl boardCtrl, VideoComponent video, IPrint iprint, emulator emulator)
        {
            m_mainMem = new Ucore1MainMemory(14);
            m_ctrlMem = new CtrlMemory(boardCtrl, video, iprint, emulator);
        }

        public CtrlMemory ctrlMemory
        {
            get { return m_ctrlMem; }
        }

        public Ucore1MainMemory ucore1MainMemory
        {
            get { return m_mainMem; }
        }
        
        public void setUCore(ucore iucore)
        {
            m_ctrlMem.setUCore(iucore);
        }

        public void setHCores(hcore[] hcores)
        {
            m_ctrlMem.setHCores(hcores);
        }

        public int size
        {
            get { return m_mainMem.size + m_ctrlMem.size; }
        }

        public void write(uint adr, ushort value)
        {
            // The address is passed on unchanged, so control memory sees bit 15 still set. For
            // example, 0x8004 arrives there as 0x8004, while 0x0004 goes to main memory.
            if ((adr & 0x8000) == 0x0000)
                m_mainMem.write(adr, value);
            else
                m_ctrlMem.write(adr, value); 
        }

        public ushort read(uint adr)
        {
            if ((adr & 0x8000) == 0x0000)
                return m_mainMem.read(adr);
            else
                return m_ctrlMem.read(adr);
        }

        public void reset()
        {
             // nothing to do
        }

        public void step()
        {
            m_ctrlMem.step();
        }
    }
}
