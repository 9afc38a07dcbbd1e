/*
 * Applies stage-6 write-back to register-value and register-lock arrays owned by the caller. Each
 * call can release a lock, write a value, or both. The lock release happens before the write.
 */
using System;
using ucore_emulator.core.components.stages;
using ucore_emulator.core.components.stages_hcore;

namespace ucore_emulator.core.stages_hcore
{
    internal class s6_writeReg : IStage, xcore_tools.IPrint
    {
        private uint[] m_regs;
        private bool[] m_regLocks;

        private xcore_tools.IPrint m_iprint;

        public s6_writeReg(xcore_tools.IPrint iprint, uint[] regs, bool[] regLocks)
        {
            m_iprint = iprint;
            m_regs = regs;
            m_regLocks = regLocks;
        }

        /// <summary>
        /// Nothing to clear, since the arrays belong to the caller.
        /// </summary>
        public void reset()
        {
        }
        
        /// <summary>
        /// rc is masked to 0..127, so both arrays need at least 128 entries. Releasing a register
        /// that is not locked throws.
        /// </summary>
        internal void process(hc_s5_out_s6_in din)
        {
            if (din.rc_unlock == true)
            {
                if (m_regLocks[din.rc&0x7F] != true)
                {
                    throw new Exception("s5_writeReg: Error, unlock an not locked register??");        
                }
                m_regLocks[din.rc & 0x7F] = false;
            }
            if (din.rc_we == true)
            {
                m_regs[din.rc&0x7F] = din.rc_data;
            }
        }

        public void print(string txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }
    }
}
