/*
 * Reads source registers for the decoded instruction and keeps the lock table that marks
 * destinations waiting for a result. The register and lock arrays come from the constructor and
 * are shared with the code that supplied them. Most decoded fields pass straight through. When a
 * register source is locked, the instruction becomes a hope_skip with no write and regLockStall is
 * reported; locking an already locked destination throws.
 */
using System;
using ucore_emulator.core.components.stages;
using ucore_emulator.core.components.stages_hcore;
using xcore_tools.Common;

namespace ucore_emulator.core.stages_hcore
{
    class s3_readReg : IStage, xcore_tools.IPrint
    {
        uint[] m_regs;
        bool[] m_regLocks;
        xcore_tools.IPrint m_iprint;
        hc_s3_out_s4_in m_out = new hc_s3_out_s4_in();

        public s3_readReg(xcore_tools.IPrint iprint, uint[] regs, bool[] regLocks)
        {
            m_iprint = iprint;
            m_regs = regs;
            m_regLocks = regLocks;
        }

        public hc_s3_out_s4_in dataOut
        {
            get { return m_out; }
        }

        /// <summary>
        /// Clears every lock; register values stay as they are.
        /// </summary>
        public void reset()
        {
            for (int i = 0; i < m_regLocks.Length; i++)
            {
                m_regLocks[i] = false;
            }
        }

        internal void process(hc_s2b_out_s3_in din, out hc_s3_out_s4_in dout, out bool regLockStall)
        {
                 dout = m_out;
                 regLockStall = false;

            dout.debug_pc = din.debug_pc;

            dout.rc_through_out = din.rc;
            dout.rc_we_through_out = din.rc_we;
            dout.imm_out = din.imm;

            dout.a_as_reg_out = din.a_as_reg;
            dout.b_as_reg_out = din.b_as_reg;
            dout.c_as_reg_out = din.c_as_reg;
            dout.condition_out = din.condition;
            dout.opcode_out = din.opcode;

            /* internal locks*/
            if (din.rc_lock)
            {
                // A second pending lock on the same destination is rejected as a write-after-write
                // hazard by throwing rather than stalling.
                if (m_regLocks[din.rc])
                {
                        regLockStall = true;
                        throw new Exception("s3_readReg: Error: Outoforder lock to and already locked register WriteToWrite Hazard");
                }
            }
            /* regs */
            dout.ra_data = m_regs[din.ra & 0x7f];
            dout.rb_data = m_regs[din.rb & 0x7f];

            // Only operands flagged as registers can stall, so a zeroed field in an immediate
            // layout never waits on register 0's lock.
            if ((din.a_as_reg && m_regLocks[din.ra & 0x7f]) ||
                (din.b_as_reg && m_regLocks[din.rb & 0x7f]))
            {
                // The instruction becomes an unconditional hope_skip that writes nothing.
                regLockStall = true;
                dout.condition_out = hcondition_t.hcc_ever;
                dout.opcode_out = hopcode_t.hope_skip;
                dout.rc_we_through_out = false;
            }
            // The lock is taken only once the instruction issues, after the source check, so a
            // stalled load does not keep it and a destination that is also a source does not
            // stall on its own lock.
            else if (din.rc_lock)
            {
                m_regLocks[din.rc] = true;
            }
        }

        /// <summary>
        /// Both print methods forward to the IPrint given to the constructor.
        /// </summary>
        public void print(String txt)
        {
            m_iprint.print(txt);
        }
        public void dprint(String txt)
        {
            m_iprint.dprint(txt);
        }
    }
}
