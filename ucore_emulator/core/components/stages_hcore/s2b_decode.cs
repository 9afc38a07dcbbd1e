/*
 * Passes decoded instruction fields from stage 2 to stage 3 unchanged, except that a register
 * number whose entry in a 128-entry enable table is set gets the execute stage's roffset added to
 * it. The execute output also carries updates to that table, and they are applied after the remap.
 */
using xcore_tools.Common;
using ucore_emulator.core.components.stages;

namespace ucore_emulator.core.components.stages_hcore
{
    class s2b_decode : bitExtraction, core.components.stages.IStage
    {
        public bool[] m_offsetEnable = new bool[128];

        public void reset()
        {
            for (int i = 0; i < m_offsetEnable.Length; i++)
                m_offsetEnable[i] = false;
        }

        private hc_s2b_out_s3_in m_out = new hc_s2b_out_s3_in();

        public hc_s2b_out_s3_in dataOut { get { return m_out; } }

        internal void process(hc_s2_out_s2b_in din, out hc_s2b_out_s3_in dout, hc_s4_out_s5_in dinExec)
        {
            dout = m_out;
            dout.a_as_reg = din.a_as_reg;
            dout.b_as_reg = din.b_as_reg;
            dout.c_as_reg = din.c_as_reg;
            dout.condition = din.condition;
            dout.opcode = din.opcode;

            dout.debug_pc = din.debug_pc;
            dout.imm = din.imm;
            dout.ra = din.ra;
            dout.rb = din.rb;
            dout.rc = din.rc;

            // Each operand is checked by its own original number. For example, ra 3 with its flag
            // enabled and roffset 16 becomes 19. All three indices must be below 128.
            if (m_offsetEnable[din.ra])
                dout.ra = din.ra + dinExec.roffset;
            if (m_offsetEnable[din.rb])
                dout.rb = din.rb + dinExec.roffset;
            if (m_offsetEnable[din.rc])
                dout.rc = din.rc + dinExec.roffset;
            
            dout.rc_lock = din.rc_lock;
            dout.rc_we = din.rc_we;


            // The table update comes last, so a change made now affects only the next instruction
            // processed.
            if (dinExec.en_roffset_en)
                m_offsetEnable[dinExec.en_roffset_num] = dinExec.en_roffset_data;
        }

        



    }
}
