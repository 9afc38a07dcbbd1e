/*
 * Reads operands for one decoded word from the shared register array, puts the immediate in place
 * of operand A when decode set imm_a, and forwards the opcode, immediate and destination fields to
 * stage four.
 */
using xcore_tools.Common;

namespace ucore_emulator.core.components.stages
{
    public class s3_readReg : bitExtraction, IStage
    {
        ushort[] m_regs;
        s3_out_s4_in m_out = new s3_out_s4_in();

        public s3_readReg(ushort[] regs)
        {
            m_regs = regs;

            reset();
        }

        public void reset()
        {
        }

        public s3_out_s4_in dataOut
        {
            get { return m_out; }
        }

        public void process(s2_out_s3_in din, out s3_out_s4_in dout)
        {
            dout = m_out;
            dout.opcode = din.decode_opcode;

            dout.debug_pc = din.debug_pc;

            // Masking with 7 keeps both indices in 0 to 7; both registers are read first, so imm_a
            // only replaces A, while simm keeps the immediate either way.
            dout.reg_data_b = m_regs[din.decode_rb & 7];
            dout.reg_data_a = m_regs[din.decode_ra & 7];
            if (din.decode_imm_a == true)
            {
                dout.reg_data_a = din.decode_imm;
            }
            dout.simm = din.decode_imm;

            dout.reg_rc = din.decode_rc;
            dout.reg_rc_we = din.decode_rc_we;
        }
    }
}
