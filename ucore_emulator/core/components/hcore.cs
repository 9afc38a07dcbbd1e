/*
 * Emulates one hcore pipeline as stages s0 to s6 linked by current and next records. Each step
 * runs the stages on the current records to produce next records, then copies next to current, so
 * data moves one stage per step like clocked registers. The 128-entry register file and its lock
 * flags are arrays shared with s3_readReg and s6_writeReg. The reset input comes from hcore_ctrl
 * and is sampled one step late. The idle flag from s4_execute freezes the front stages,
 * s6_writeReg and the record copy, while s4_execute and s5_merge keep running.
 */
using System;
using ucore_emulator.core.stages_hcore;
using xcore_tools;
using ucore_emulator.core.components.stages_hcore;
using System.Text;
namespace ucore_emulator.core.components
{

    // ------------------------------------------------------------------------
    // hCore implementation
    // ------------------------------------------------------------------------
    public class hcore : IClocked, IPrint
    {
        /// <summary>
        /// Size of the register file. getRegValue and getRegLock index by it directly, so register
        /// numbers of 128 and above throw IndexOutOfRangeException.
        /// </summary>
        private const uint regCount = 128;
        // ------------------------------------------------------------------------
        // local 
        // ------------------------------------------------------------------------
        private IPrint m_iprint;
        private ext_bus m_bus;
        private UInt32 m_hcoreId;
        /// <summary>
        /// Reset level used on the next step; it starts true, so a new core begins held in reset.
        /// </summary>
        private bool m_reset;

        // ------------------------------------------------------------------------
        // instances
        // ------------------------------------------------------------------------
        private hcore_thread_ctrl m_thread_ctrl;
        private hcore_ctrl m_hcore_ctrl;
        private s0_fetch s0_fetch;
        private s1_score s1_score;
        private s2_decode s2_decode;
        private s2b_decode s2b_decode;
        private s3_readReg s3_readReg;
        public s4_execute s4_execute;
        private s5_merge s5_merge;
        private s6_writeReg s6_writeReg;
        private hDCache m_hDCache;

        /// <summary>
        /// The front stages are gated by the value left from the previous step. The record copy at
        /// the end of step already uses the value s4_execute just wrote.
        /// </summary>
        public bool idle = false;

        private uint m_total_core_count;

        // ------------------------------------------------------------------------
        // register file
        // ------------------------------------------------------------------------
        private UInt32[] m_regs = new UInt32[regCount];
        private bool[] m_regLocks = new bool[regCount];

        public UInt32 getRegValue(UInt32 regNum)
        {
            return m_regs[regNum];
        }

        public bool getRegLock(UInt32 regNum)
        {
            return m_regLocks[regNum];
        }

        public bool getRegOffsetEnabled(UInt32 regNum)
        {
            // Reads the offset-enable state kept inside s2b_decode rather than in this class.
            return s2b_decode.m_offsetEnable[regNum];
        }



        // ------------------------------------------------------------------------
        // stage value records
        // ------------------------------------------------------------------------
        private hc_s0_out_s1_in s1_current = new hc_s0_out_s1_in();
        private hc_s1_out_s2_in s2_current = new hc_s1_out_s2_in();
        private hc_s2_out_s2b_in s2b_current = new hc_s2_out_s2b_in();
        private hc_s2b_out_s3_in s3_current = new hc_s2b_out_s3_in();
        private hc_s3_out_s4_in s4_current = new hc_s3_out_s4_in();
        private hc_s4_out_s5_in s5_current = new hc_s4_out_s5_in();
        private hc_s5_out_s6_in s6_current = new hc_s5_out_s6_in();

        /// <summary>
        /// Each step reassigns these through the stages' out parameters before they are copied into
        /// the current records.
        /// </summary>
        public hc_s0_out_s1_in s1_next = new hc_s0_out_s1_in();
        public hc_s1_out_s2_in s2_next = new hc_s1_out_s2_in();
        public hc_s2_out_s2b_in s2b_next = new hc_s2_out_s2b_in();
        public hc_s2b_out_s3_in s3_next = new hc_s2b_out_s3_in();
        public hc_s3_out_s4_in s4_next = new hc_s3_out_s4_in();
        public hc_s4_out_s5_in s5_next = new hc_s4_out_s5_in();
        public hc_s5_out_s6_in s6_next = new hc_s5_out_s6_in();

        // ------------------------------------------------------------------------
        // constructor
        // ------------------------------------------------------------------------
        public hcore(ext_bus iext_bus, IPrint iprint, uint hcoreId, hcore_thread_ctrl thread_ctrl, uint total_core_count, hcore_ctrl hcore_ctrl)
        {
            m_iprint = iprint;

            m_bus = iext_bus;

            m_hcoreId = hcoreId;

            m_reset = true;

            m_thread_ctrl = thread_ctrl;

            m_total_core_count = total_core_count;

            m_hcore_ctrl = hcore_ctrl;

            m_hDCache = new hDCache();

            // stages
            s0_fetch = new s0_fetch(m_bus);
            s1_score = new s1_score();
            s2_decode = new s2_decode();
            s2b_decode = new s2b_decode();
            // s3_readReg and s6_writeReg receive the same arrays, so a value written by one is
            // seen by the other without copying.
            s3_readReg = new s3_readReg(iprint, m_regs, m_regLocks);
            // s4_execute and s5_merge share one hDCache instance.
            s4_execute = new s4_execute(m_bus, iprint, hcoreId, m_thread_ctrl, m_total_core_count, m_hcore_ctrl, m_hDCache);
            s5_merge = new s5_merge(m_iprint, m_hDCache);
            s6_writeReg = new s6_writeReg(iprint, m_regs, m_regLocks);

            // Zeroes registers and locks at construction; reset later clears only the locks.
            for (uint i = 0; i < regCount; i++)
            {
                m_regs[i] = 0;
                m_regLocks[i] = false;
            }
        }


        // ------------------------------------------------------------------------
        // reset
        // ------------------------------------------------------------------------
        public void reset(bool reset)
        {
            // Sets the level only; the stages see it when step next samples m_reset.
            m_reset = reset;
        }

        // ------------------------------------------------------------------------
        // reset
        // ------------------------------------------------------------------------
        public void reset()
        {
            print(String.Format("hcore[{0}] reset\n", this.m_hcoreId));
            // Resets the thread controller, every stage, both record sets and the cache. Register
            // values are kept and only their locks are cleared.
            this.reset(true);
            m_thread_ctrl.reset();
            s0_fetch.reset();
            s1_score.reset();
            s2_decode.reset();
            s2b_decode.reset();
            s3_readReg.reset();
            s4_execute.reset();
            s5_merge.reset();
            s6_writeReg.reset();

            s1_current.reset();
            s2_current.reset();
            s2b_current.reset();
            s3_current.reset();
            s4_current.reset();
            s5_current.reset();
            s6_current.reset();

            s1_next.reset();
            s2_next.reset();
            s2b_next.reset();
            s3_next.reset();
            s4_next.reset();
            s5_next.reset();
            s6_next.reset();

            m_hDCache.reset();

            // clear reg locks
            for (uint i = 0; i < regCount; i++)
            {
                m_regLocks[i] = false;
            }
        }


        // ------------------------------------------------------------------------
        // step
        // ------------------------------------------------------------------------
        public void step()
        {
            // default values
            bool fetch = false;
            bool resetPending = false;
            bool debugDump = false;


            // logic
            // The release is taken one step late: the step that first sees it still holds the core,
            // applies the config queued before it and puts the start pc into pc_out for s0_fetch.
            bool reset = m_reset;
            m_reset = m_hcore_ctrl.isHCoresReset();
            if (!idle)
            {
                // s0_fetch and s2b_decode also take s5_current, the record s4_execute produced on
                // the previous step, as feedback into the front of the pipeline.
                s0_fetch.process(s5_current, out s1_next, reset);
                s1_score.process(s1_current, out s2_next);
                s2_decode.process(s2_current, out s2b_next);
                s2b_decode.process(s2b_current, out s3_next, s5_current);
                // s6_writeReg runs before s3_readReg, so register values and locks it changes in
                // this step are already in the shared arrays when s3_readReg reads them.
                s6_writeReg.process(s6_current);
                s3_readReg.process(s3_current, out s4_next, out fetch);
            }
            // fetch stays false when idle skipped s3_readReg. s4_execute runs on every step and
            // sets idle and debugDump for this step.
            s4_execute.process(fetch, s4_current, out s5_next, reset, out idle, out resetPending, out debugDump);
            s5_merge.process(s5_current, out s6_next);



            // copy next records to current ( after evaluation)
			if(debugDump)
			{
				// The dump runs before the copy, so it reports s4_current, the record just
				// executed, together with the register file after this step's writes.
				printDump();
			}
			
			if(!idle)
			{
            	// register values
            	s1_next.copy(ref s1_current, fetch);
            	s2_next.copy(ref s2_current, fetch);
            	s2b_next.copy(ref s2b_current, fetch);
            	s3_next.copy(ref s3_current, fetch);
            	// The s4 and s6 copies always pass false; the other five pass the fetch result
            	// from s3_readReg.
            	s4_next.copy(ref s4_current, false);
            	s5_next.copy(ref s5_current, fetch);
            	s6_next.copy(ref s6_current, false);
			}
        }
		
		private void printDump()
		{
            StringBuilder sb = new StringBuilder();
            uint opcodetrace;
            // Reads the 32-bit word at debug_pc from SDRAM through its even-aligned word pair and
            // decodes it for the trace text.
            m_bus.sdram.read(s4_current.debug_pc, out opcodetrace);
            hcore_assembler_library.Opcode.HOpcode op = new hcore_assembler_library.Opcode.HOpcode();
            op.decode(opcodetrace);

            sb.Append(String.Format("dump at pc = {0:X8} '{3}' last = {1:X8} t = {2} ", s4_current.debug_pc, s4_execute.last, s4_execute.t == true ? 1 : 0, op.trace()));
            for (uint regnum = 0; regnum < regCount; regnum++)
            {
                // A '*' after a value marks a locked register.
                sb.Append(String.Format("r{0} = {1:X8}{2} ", regnum, m_regs[regnum], m_regLocks[regnum] ? '*' : ' '));
            }

            sb.Append("\n");

            print(sb.ToString());
        }
    
    
        // ------------------------------------------------------------------------
        // print
        // ------------------------------------------------------------------------
        public void print(string txt)
        {
            this.m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            this.m_iprint.dprint(txt);
        }
    }
}
