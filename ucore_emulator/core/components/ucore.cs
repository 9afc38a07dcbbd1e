/*
 * Emulates the core as a clocked pipeline. Each step runs every stage once on the "current" latch
 * records and collects the results in the "next" records. It then copies next into current, so
 * within one cycle every stage sees only values latched at the end of the previous cycle. The
 * register read and write-back stages share the m_regs array, and fetch and load share the bus.
 * Execution can ask for a state dump. When statistics are on, each step feeds the analytics object
 * with the opcode, branch spacing and line counts.
 */
using System;
using ucore_emulator.core.components.stages;
using ucore_emulator.core.components.memory;
using ucore_emulator.core.components.memory.ctrl;
using ucore_emulator.core.components.video;
using xcore_tools;

namespace ucore_emulator.core.components
{
    public class ucore : IClocked, IPrint
    {
		public UCoreAnalaystic analystic { get { return m_analystic; } }
        UCoreAnalaystic m_analystic = new UCoreAnalaystic();



        IPrint m_iprint;
        ucore_bus m_bus;
        ext_bus m_ext_bus;
		public double frequency
		{
			get { return m_frequency; }
		}

		private double m_frequency = 106484848.0;
		

        
        ushort[] m_regs = new ushort[8];
        public ulong m_cycleCount;
        public bool m_irq;

        int m_statistic;
        public int enableStatistic { get { return m_statistic; } set { m_statistic = value; } }
        /// <summary>
        /// Reads false and ignores writes while s4 is null.
        /// </summary>
        public bool enableRuntimeCheck { get { return s4 != null && s4.enableRuntimeCheck; } set { if (s4 != null) s4.enableRuntimeCheck = value; } }

        

        public void setIrq(bool iirq)
        {
            m_irq = iirq;
        }

        public stages.s0_prepareFetch stage_prepareFetch { get { return s0; } }
        public stages.s1_fetch stage_fetch { get { return s1; } }
        public stages.s2_decode stage_decode { get { return s2; } }
        public stages.s3_readReg stage_readReg { get { return s3; } }
        public stages.s4_execute stage_execute { get { return s4; } }
        public stages.s5_writeReg stage_writeReg { get { return s5; } }

        s0_prepareFetch s0;
        s1_fetch s1;
        s2_decode s2;
        s3_readReg s3;
        s4_execute s4;
        s5_writeReg s5;
        m0_prepareLoad m0;
        m1_load m1;
        ushort m2_current;

        s0_out_s1_in    s1_current = new s0_out_s1_in();
        s1_out_s2_in    s2_current = new s1_out_s2_in();
        s2_out_s3_in    s3_current = new s2_out_s3_in();
        s3_out_s4_in    s4_current = new s3_out_s4_in();
        s4_out_s5_in    s5_current = new s4_out_s5_in();
        m0_out_m1_in    m1_current = new m0_out_m1_in();

        public s0_out_s1_in     s1_next = new s0_out_s1_in();
        public s1_out_s2_in     s2_next = new s1_out_s2_in();
        public s2_out_s3_in     s3_next = new s2_out_s3_in();
        public s3_out_s4_in     s4_next = new s3_out_s4_in();
        public s4_out_s5_in     s5_next = new s4_out_s5_in();
        public m0_out_m1_in     m1_next = new m0_out_m1_in();
        public ushort m2_next;


        public ucore(ucore_bus ibus, ext_bus iext_bus, IPrint iprint)
        {
            m_iprint = iprint;
            m_irq = false;

            m_bus = ibus;
            m_ext_bus = iext_bus;
            
            m_cycleCount = 0;

            s0 = new s0_prepareFetch();
            s1 = new s1_fetch(m_bus);
            s2 = new s2_decode();
            // s3 and s5 get the same m_regs array, so what s5 stores there is what s3 reads.
            s3 = new s3_readReg(m_regs);
            s4 = new s4_execute(iprint);
            s5 = new s5_writeReg(m_regs);
            m0 = new m0_prepareLoad();
            m1 = new m1_load(m_bus);
        }

        public ucore_bus bus { get { return m_bus; } }
        public ext_bus ext_bus { get { return m_ext_bus; } }

		public ushort[] regs
		{
			get { return m_regs; }
		}


        

        public void step()
        {
            // do your job!
            m0.process(s5_current, out m1_next);
            // m1 receives the latched execute output as a third input, alongside its own current
            // latch.
            m1.process(m1_current, out m2_next, s5_current);
            s0.process(s5_current, out s1_next);
            s1.process(s1_current, out s2_next);
            s2.process(s2_current, out s3_next);
            // s5 runs before s3. Because they share m_regs, a value s5 stores from the latched
            // execute result is visible to s3's read within the same step.
            s5.process(s5_current);
            s3.process(s3_current, out s4_next);

            // These two execute inputs are set here, just before s4 runs, rather than by s3: the
            // external irq flag and the load result latched last cycle.
            s4_current.irq = m_irq;
            s4_current.mem_q = m2_current;

            bool info;
            s4.process(this, s4_current, out s5_next, m_ext_bus, out info);
            
            if (info)
            {
                // The dump's placeholders are numbered by argument position, not by text order.
                // The pc is argument 22, the stored pc is 23 and the three irq values are 24 to
                // 26. storeData is always printed as 0.
                ushort storeData = 0;

                string outText = String.Format(
                    "Dump: pc:{22:X4} pc_st:{23:X4} r0:{0:X4} r1:{1:X4} r2:{2:X4} r3:{3:X4} r4:{4:X4} r5:{5:X4} r6:{6:X4} r7:{7:X4} sp:{8:X4} esasdr:{9:X8}={10:X4} t:{11} i:{12} LoadQueueCnt:{13}    L2D U:{14:X8} V:{15:X8} DU:{16:X8} DV:{17:X8} XMSK:{18:X4} YMSK:{19:X4} WIDTH:{20:X4} SADR:{21:X4} IRQMEMORY:{24:X4} IRQCURRENT:{25:X4} IRQMSK:{26:X4}", 
                    m_regs[0], m_regs[1], m_regs[2], m_regs[3], m_regs[4], m_regs[5], m_regs[6], m_regs[7],
                    s4.m_sp, s4.m_espage, storeData, s4.m_t ? 1 : 0, s4.m_i ? 1 : 0,
                    s4.m_extLoadQueue.Count,
                    s4.l2d.s0.iu, s4.l2d.s0.iv, s4.l2d.s0.idu, s4.l2d.s0.idv, s4.l2d.s0.ixmask, s4.l2d.s0.iymask,
                    s4.l2d.s0.ixwidth, s4.l2d.s0.isadr, s4.m_pc,
                    s4.m_stored_pc,
                    m_bus.ctrlMemory.irqMemory, m_bus.ctrlMemory.irqCurrent, m_bus.ctrlMemory.irqMsk);
                this.print(outText + "\n");
            }

            // Copying happens only after every stage has run. Copying any earlier would let a
            // later stage see this cycle's output from an earlier one.
            s1_next.copy(ref s1_current);
            s2_next.copy(ref s2_current);
            s3_next.copy(ref s3_current);
            s4_next.copy(ref s4_current);
            s5_next.copy(ref s5_current);
            m1_next.copy(ref m1_current);
            m2_current = m2_next;

            if (m_statistic != 0)
            {
                // After the copy, s3_next still holds the opcode s2 decoded in this step, so one
                // opcode is counted per step while statistics are on.
                opcode_t op = s3_next.decode_opcode;
                m_analystic.increasOpcodeUsage(op);
                if (op == opcode_t.ope_brtc || op == opcode_t.ope_br || 
                    op == opcode_t.ope_brts || op == opcode_t.ope_jmpts || op == opcode_t.ope_jmptc || op == opcode_t.ope_jmpi)
                {
                    long delta = (long)m_cycleCount;
                    // The delay is the distance in cycles from the previous branch. When
                    // lastBranchCycle is 0, the reference becomes cycleCount+4, which gives 4. For
                    // example, branches at cycles 100 and 107 give 7, and a first branch at cycle
                    // 50 gives |50-54| = 4.
                    delta -= m_analystic.lastBranchCycle == 0 ? (long)(m_cycleCount + 4) : (long)m_analystic.lastBranchCycle;
                    UInt64 branchDelay = delta < 0 ? (UInt64)(-delta) : (UInt64)delta;
                    m_analystic.branchCount ++;
                    m_analystic.aprBranchDelay += branchDelay;
                    m_analystic.minBranchDelay = Math.Min(branchDelay, m_analystic.minBranchDelay);
                    m_analystic.maxBranchDelay = Math.Max(branchDelay, m_analystic.maxBranchDelay);
                    m_analystic.lastBranchCycle = m_cycleCount;
                }
                // update analystic
                m_analystic.incrementLineUsage(s5_current.pc);
            }
            // inc. cycle count
			m_cycleCount++;
        }

        public void reset()
        {
            m_irq = false;

            s0.reset();
            s1.reset();
            s2.reset();
            s3.reset();
            s4.reset();
            s5.reset();
            m0.reset();
            m1.reset();

            s1_current.reset();
            s2_current.reset();
            s3_current.reset();
            s4_current.reset();
            s5_current.reset();
            m1_current.reset();


            s1_next.reset();
            s2_next.reset();
            s3_next.reset();
            s4_next.reset();
            s5_next.reset();
            m1_next.reset();

            m_cycleCount = 0;

            // This clears the opcode and line counts and the branch min, max and last cycle, but
            // not branchCount or aprBranchDelay. m2_current and m2_next are not reset anywhere in
            // this method.
            m_analystic.clear();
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
