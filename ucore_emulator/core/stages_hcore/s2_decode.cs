/*
 * Turns one 32-bit instruction word into register numbers, an immediate, operand-kind flags, an
 * opcode and a condition. Bits 23..21 are read twice: the first switch picks where the register
 * fields and immediate sit, and the second marks which of a, b and c name registers. Bits 31..30
 * then split words into an ALU group and a memory group. The ALU group takes its opcode from bits
 * 31..26 and its condition from bits 25..24; the memory group takes its opcode from bits 29..24
 * and gets a fixed condition. Opcodes also set rc_we or rc_lock, which s3_readReg passes through
 * or uses to lock the destination.
 */
using System.Linq;
using ucore_emulator.core.components.stages;
using ucore_emulator.core.components.stages_hcore;
using xcore_tools.Common;

namespace ucore_emulator.core.stages_hcore
{
    class s2_decode : bitExtraction, IStage
    {
        hc_s2_out_s2b_in m_out = new hc_s2_out_s2b_in();

        public void reset()
        {

        }

        public hc_s2_out_s2b_in dataOut
        {
            get { return m_out; }
        }

        /// <summary>
        /// Fields are overwritten rather than cleared first, so each case below must assign every
        /// field it owns.
        /// </summary>
        internal void process(hc_s1_out_s2_in din, out hc_s2_out_s2b_in dout)
        {
            dout = m_out;
            dout.debug_pc = din.debug_pc;
            // Layout selector. Register fields are 7 bits wide, values 0 to 127, matching the 0x7f
            // mask s3_readReg applies when reading registers.
            uint imcode = extr(din.data_in, 23, 21);
            switch (imcode)
            {
                // Three registers and no immediate: rc from bits 20..14, rb from 13..7, ra from
                // 6..0.
                case 0x0:
                    {
                        dout.rc = extr(din.data_in, 20, 14);
                        dout.rb = extr(din.data_in, 13, 7);
                        dout.ra = extr(din.data_in, 6, 0);
                        dout.imm = 0; //don't care
                        break;
                    }
                case 0x1:
                    {
                        dout.rc = 0;
                        dout.rb = extr(din.data_in, 20, 14);
                        dout.ra = extr(din.data_in, 13, 7);
                        dout.imm = extr(din.data_in, 6, 0);
                        break;
                    }
                case 0x2:
                    {
                        dout.rc = extr(din.data_in, 20, 14);
                        dout.rb = 0;
                        dout.ra = extr(din.data_in, 13, 7);
                        dout.imm = extr(din.data_in, 6, 0);
                        break;
                    }
                // One register and a 14-bit immediate from bits 13..0, as in layouts 5 and 6;
                // together with the 7-bit register field, this fills bits 20..0.
                case 0x3:
                    {
                        dout.rc = 0;
                        dout.rb = 0;
                        dout.ra = extr(din.data_in, 20, 14);
                        dout.imm = extr(din.data_in, 13, 0);
                        break;
                    }
                case 0x4:
                    {
                        dout.rc = extr(din.data_in, 20, 14);
                        dout.rb = extr(din.data_in, 13, 7);
                        dout.ra = 0;
                        dout.imm = extr(din.data_in, 6, 0);
                        break;
                    }
                case 0x5:
                    {
                        dout.rc = 0;
                        dout.rb = extr(din.data_in, 20, 14);
                        dout.ra = 0;
                        dout.imm = extr(din.data_in, 13, 0);
                        break;
                    }
                case 0x6:
                    {
                        dout.rc = extr(din.data_in, 20, 14);
                        dout.rb = 0;
                        dout.ra = 0;
                        dout.imm = extr(din.data_in, 13, 0);
                        break;
                    }
                // No registers; bits 20..0 form a 21-bit immediate, passed to exts with bit
                // position 20, its top bit, and stored as uint.
                case 0x7:
                    {
                        dout.rc = 0;
                        dout.rb = 0;
                        dout.ra = 0;
                        dout.imm = (uint)exts(extr(din.data_in, 20, 0), 20);
                        break;
                    }
            }

            // Same bits as imcode, so each layout above pairs with one flag setting below: every
            // register field a layout zeroed is marked as not a register.
            uint functioncode = extr(din.data_in, 23, 21);
            switch (functioncode)
            {
                //access of regs (nul means act as zero and don't ask the register
                case 0x0: //rc r r r = move nul 
                    {
                        dout.a_as_reg = true;
                        dout.b_as_reg = true;
                        dout.c_as_reg = true;
                        break;
                    }
                case 0x1:
                    {
                        dout.a_as_reg = true;
                        dout.b_as_reg = true;
                        dout.c_as_reg = false;
                        break;
                    }
                case 0x2: //nul = sw22_on ? irom_out : rc;
                    {
                        dout.a_as_reg = true;
                        dout.b_as_reg = false;
                        dout.c_as_reg = true;
                        break;
                    }
                case 0x3: //rc = imm
                    {
                        dout.a_as_reg = true;
                        dout.b_as_reg = false;
                        dout.c_as_reg = false;
                        break;
                    }
                case 0x4: //rc r 0
                    {
                        dout.a_as_reg = false;
                        dout.b_as_reg = true;
                        dout.c_as_reg = true;
                        break;
                    }
                case 0x5: //nul r imm
                    {
                        dout.a_as_reg = false;
                        dout.b_as_reg = true;
                        dout.c_as_reg = false;
                        break;
                    }
                case 0x6: //nul = rc, imm
                    {
                        dout.a_as_reg = false;
                        dout.b_as_reg = false;
                        dout.c_as_reg = true;

                        break;
                    }

                case 0x7:
                    {
                        dout.a_as_reg = false;
                        dout.b_as_reg = false;
                        dout.c_as_reg = false;
                        break;
                    }
            }

            /* operation code input interpretation*/
            {
                // Both flags start false, so opcodes that set neither request no write and no
                // lock. This covers the compares, jmp, br and the stores.
                dout.rc_we = false;
                dout.rc_lock = false;
                // A top two bits of 0b11 select the memory group; any other value is the ALU
                // group. Example: a top byte of 0x08 has bits 31..26 = 2 and bits 25..24 = 0, so
                // it decodes as hope_add with hcc_ever.
                if ((extr(din.data_in, 31, 30) != 0x3))
                {
                    // A six-bit field, but values 0x30 to 0x3F have bits 31..30 = 0b11 and go to
                    // the memory group. So 0x2F is the highest code this switch sees, and 0x1B to
                    // 0x2C fall to hope_illegal.
                    uint aluopcode = extr(din.data_in, 31, 26);
                    switch (aluopcode)
                    {
                        //access results
                        case 0x00:
                            dout.opcode = hopcode_t.hope_move;
                            dout.rc_we = true;
                            break;
                        case 0x01:
                            dout.opcode = hopcode_t.hope_moveh;
                            dout.rc_we = true;
                            break;
                        case 0x02:
                            dout.opcode = hopcode_t.hope_add;      
                            dout.rc_we = true;
                            break;
                        case 0x03:
                            dout.opcode = hopcode_t.hope_sub;       
                            dout.rc_we = true; 
                            break;
                        case 0x04:
                            dout.opcode = hopcode_t.hope_cmplo;    
                            break;
                        case 0x05:
                            dout.opcode = hopcode_t.hope_cmplos;   
                            break;
                        case 0x06:
                            dout.opcode = hopcode_t.hope_cmple;    
                            break;
                        case 0x07:
                            dout.opcode = hopcode_t.hope_cmples;   
                            break;
                        case 0x08:
                            dout.opcode = hopcode_t.hope_cmpeq;    
                            break;
                        case 0x09:
                            dout.opcode = hopcode_t.hope_jmp;      
                            break;
                        case 0x0A:
                            dout.opcode = hopcode_t.hope_br;       
                            break;
                        case 0x0B:
                            dout.opcode = hopcode_t.hope_gpc;      
                            dout.rc_we = true;
                            break;
                        case 0x0C:
                            dout.opcode = hopcode_t.hope_and;      
                            dout.rc_we = true;
                            break;
                        case 0x0D:
                            dout.opcode = hopcode_t.hope_or;       
                            dout.rc_we = true;
                            break;
                        case 0x0E:
                            dout.opcode = hopcode_t.hope_xor;      
                            dout.rc_we = true;
                            break;
                        case 0x0F:
                            dout.opcode = hopcode_t.hope_bic;      
                            dout.rc_we = true;
                            break;
                        case 0x10:
                            dout.opcode = hopcode_t.hope_mul;      
                            dout.rc_we = true;
                            break;
                        case 0x11:
                            dout.opcode = hopcode_t.hope_mulh;     
                            dout.rc_we = true;
                            break;
                        case 0x12:
                            dout.opcode = hopcode_t.hope_lsr;      
                            dout.rc_we = true;
                            break;
                        case 0x13:
                            dout.opcode = hopcode_t.hope_lsl;      
                            dout.rc_we = true;
                            break;
                        case 0x14:
                            dout.opcode = hopcode_t.hope_asr;      
                            dout.rc_we = true;
                            break;
                        case 0x15:
                            dout.opcode = hopcode_t.hope_st;       
                            break;
                        case 0x16:
                            dout.opcode = hopcode_t.hope_stw;      
                            break;
                        case 0x17:
                            dout.opcode = hopcode_t.hope_uexec;    
                            break;
                        case 0x18:
                            dout.opcode = hopcode_t.hope_rsub;     
                            dout.rc_we = true;
                            break;
                        case 0x19:
                            dout.opcode = hopcode_t.hope_stc;      
                            break;
                        case 0x1a:
                            dout.opcode = hopcode_t.hope_roe;      
                            break;
                        case 0x2D:
                            dout.opcode = hopcode_t.hope_idle;
                            break;
                        case 0x2E:
                            dout.opcode = hopcode_t.hope_dump;
                            break;
                        case 0x2F:
                            dout.opcode = hopcode_t.hope_nop;
                            break;
                        default:
                            dout.opcode = hopcode_t.hope_illegal;
                            break;
                    }
                    // All four two-bit values are listed, so the condition is always assigned for
                    // ALU opcodes.
                    uint conditionalcode = extr(din.data_in, 25, 24); //for alu ops
                    switch (conditionalcode)
                    {
                        case 0x0:
                            dout.condition = hcondition_t.hcc_ever;
                            break;
                        case 0x1:
                            dout.condition = hcondition_t.hcc_ts;
                            break;
                        case 0x2:
                            dout.condition = hcondition_t.hcc_tc;
                            break;
                        case 0x3:
                            dout.condition = hcondition_t.hcc_never;
                            break;
                    }
                }
                else
                {

                    // Example: a top byte of 0xC0 gives 0 here and decodes as hope_ld, which
                    // reserves rc with rc_lock rather than writing through rc_we. Codes 0x07 to
                    // 0x3F decode as hope_illegal.
                    uint memopcode = extr(din.data_in, 29, 24);
                    switch (memopcode)
                    {
                        case 0x00:     //read from mem and write into reg 
                            dout.opcode = hopcode_t.hope_ld;      //nary
                            dout.rc_lock = true;
                            break;
                        case 0x01:
                            dout.opcode = hopcode_t.hope_ldw;      //nary
                            dout.rc_lock = true;
                            break;
                        case 0x02:
                            dout.opcode = hopcode_t.hope_ldws;     //nary
                            dout.rc_lock = true;
                            break;
                        // gssr is the only memory-group opcode that writes rc directly instead of
                        // locking it.
                        case 0x03:
                            dout.opcode = hopcode_t.hope_gssr;     //nary
                            dout.rc_we = true;
                            break;
                        case 0x04:
                            dout.opcode = hopcode_t.hope_sssr;     //nary
                            break;
                        case 0x05:
                            dout.opcode = hopcode_t.hope_uexecs;   //nary
                            dout.rc_lock = true;
                            break;
                        case 0x06:
                            dout.opcode = hopcode_t.hope_ldc;
                            dout.rc_lock = true;
                            break;
                        default:
                            dout.opcode = hopcode_t.hope_illegal;
                            break;
                    }
                    dout.condition = hcondition_t.hcc_ever; //conditional code available for alu ops only
                }
            }
        }
    }
}
