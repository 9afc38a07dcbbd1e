/*
 * Turns one 16-bit instruction word per call into the fields the register-read stage needs: an
 * opcode, three register indices, an immediate, a destination write-enable flag and a flag saying
 * the immediate replaces operand A. process walks a prefix tree on the top bits (bit 15, then 14,
 * then 13 to 11), and each leaf both names the opcode from its field and lays out the register and
 * immediate fields of its format. The only state carried between calls is the dexti extension: a
 * dexti word stores its low 11 bits, and the next call alone places them above that word's own
 * immediate field. Calls must therefore come in program order, one per word.
 */
using xcore_tools.Common;

namespace ucore_emulator.core.components.stages
{
    /// <summary>
    /// Stage two: takes the word delivered in s1_out_s2_in and fills an s2_out_s3_in, which
    /// s3_readReg.process reads through its decode_* fields; extr, wrapped by getBits, is inherited
    /// from bitExtraction.
    /// </summary>
    public class s2_decode : bitExtraction, IStage
    {
        /// <summary>
        /// bitCount bits of value from startBit upwards, e.g. getBits(v, 11, 4) is bits 14..11.
        /// </summary>
        static ushort getBits(ushort value, int startBit, int bitCount)
        {
            // Converts start-plus-count into the high and low bit indices extr takes, so
            // getBits(v, 9, 4) passes 12 and 9, and getBits(v, 0, 11) passes 10 and 0.
            return extr(value, startBit + bitCount - 1, startBit);
        }

        /// <summary>
        /// Pairs a valid flag with a preallocated decoded record, one per 16-bit index of
        /// decodeCache.
        /// </summary>
        class decodeCache_line
        {
            public bool valid;
            public s2_out_s3_in dout;

            /// <summary>
            /// Each line starts invalid and already owns a record, so an entry never holds a null
            /// output.
            /// </summary>
            public decodeCache_line()
            {
                valid = false;
                dout = new s2_out_s3_in();
            }
        };

        /// <summary>
        /// Extension bits that apply to the word decoded in the current call; they are zero unless
        /// the call just before decoded a dexti word.
        /// </summary>
        ushort m_CurrentDiextended;
        /// <summary>
        /// Written only by the dexti case and moved into m_CurrentDiextended at the start of the
        /// next call, so it is the single piece of decode state that links two consecutive words.
        /// </summary>
        ushort m_NextDiextended;
        s2_out_s3_in m_out = new s2_out_s3_in();
        /// <summary>
        /// 0xFFFF + 1 gives 65536 entries, so every ushort value is an in-range index.
        /// </summary>
        decodeCache_line[] decodeCache = new decodeCache_line[0xFFFF + 1];       //leave entire memory base open as index

        public s2_decode()
        {
            // Fills every slot at construction, one allocation per index, so code reading any
            // index never meets null.
            for (int loop = 0; loop < 0xFFFF + 1; loop++)
            {
                decodeCache[loop] = new decodeCache_line();
            }
        }

        /// <summary>
        /// Holds nothing to reset; both extension fields keep their values across it.
        /// </summary>
        public void reset()
        {
        }

        /// <summary>
        /// Exposes m_out, the record that process hands out as dout.
        /// </summary>
        public s2_out_s3_in dataOut
        {
            get { return m_out; }
        }

        /// <summary>
        /// Decodes din.data_in into dout: the nested switches choose the opcode, and after each
        /// group's switch the register indices, immediate and imm_a are set once for that group's
        /// format. Each leaf group assigns rc, rb, ra, imm and imm_a itself, so no operand field
        /// depends on the word decoded before.
        /// </summary>
        public void process(s1_out_s2_in din, out s2_out_s3_in dout)
        {
            // Promote-then-clear gives an extension a life of exactly one call: a dexti sets next
            // to 5, the following call moves 5 into current and zeroes next, and the call after
            // that sees 0 again unless it too follows a dexti.
            m_CurrentDiextended = m_NextDiextended;
            m_NextDiextended = 0;               //ALWAYS reset on this, got timing conflicts...
          
            // From here on all outputs are written through dout; m_out is what dataOut returns.
            dout = m_out;
            // Register write-back defaults off; only cases that set decode_rc_we true produce a
            // result in rc, so compares, jumps, stores, branches, illegal words and all control
            // operations leave it false.
            dout.decode_rc_we = false;          //most instructions (memory writes etc.) not                                             
            // Cleared here as well, though every format group sets imm_a again after its switch.
            dout.decode_imm_a = false;

            // Passed through untouched so the decoded record stays paired with the value stage one
            // supplied for this word.
            dout.debug_pc = din.debug_pc;

            // Bit 15 clear selects the sixteen opcodes that take an 8-bit immediate; set selects
            // every other format.
            switch (getBits(din.data_in, 15, 1))
            {
                case 0:
                    #region 0***_****_****_****
                    // Bits 14 to 11 give a 4-bit opcode, and every one of the sixteen values names
                    // an operation, so no word in this group decodes as illegal.
                    switch (getBits(din.data_in, 11, 4))
                    {
                        case 0:
                            dout.decode_opcode = opcode_t.ope_movei; dout.decode_rc_we = true;
                            break;

                        case 1:
                            dout.decode_opcode = opcode_t.ope_moveih; dout.decode_rc_we = true;
                            break;

                        case 2:
                            dout.decode_opcode = opcode_t.ope_addi; dout.decode_rc_we = true;
                            break;

                        case 3:
                            dout.decode_opcode = opcode_t.ope_subi; dout.decode_rc_we = true;
                            break;

                        case 4:
                            dout.decode_opcode = opcode_t.ope_lsri; dout.decode_rc_we = true;
                            break;

                        case 5:
                            dout.decode_opcode = opcode_t.ope_asri; dout.decode_rc_we = true;
                            break;

                        case 6:
                            dout.decode_opcode = opcode_t.ope_muli; dout.decode_rc_we = true;
                            break;

                        case 7:
                            // The three immediate compares leave decode_rc_we false, so no
                            // register is written.
                            dout.decode_opcode = opcode_t.ope_cmpeqi;
                            break;

                        case 8:
                            dout.decode_opcode = opcode_t.ope_cmploi;
                            break;

                        case 9:
                            dout.decode_opcode = opcode_t.ope_cmplosi;
                            break;

                        case 10:
                            dout.decode_opcode = opcode_t.ope_gpci; dout.decode_rc_we = true;
                            break;

                        case 11:
                            // jmpi, extri and rqldi also leave decode_rc_we false and write no
                            // register.
                            dout.decode_opcode = opcode_t.ope_jmpi;
                            break;

                        case 12:
                            dout.decode_opcode = opcode_t.ope_extri;
                            break;

                        case 13:
                            dout.decode_opcode = opcode_t.ope_rqldi;
                            break;

                        case 14:
                            dout.decode_opcode = opcode_t.ope_getsp; dout.decode_rc_we = true;
                            break;

                        case 15:
                            // dexti keeps bits 10 to 0 for the next call only: word 0x7805 has
                            // bits 14 to 11 equal to 15 and stores 0x005. Its own rc, rb and imm
                            // are still filled below, using whatever extension was current for it.
                            dout.decode_opcode = opcode_t.ope_dexti; m_NextDiextended = (ushort)getBits(din.data_in, 0, 11);
                            break;

                        default:
                            break;
                    }
                    // Format 0 oooo rrr iiiiiiii: the register field at bits 10 to 8 (11 - 3 = 8)
                    // goes to both rc and rb, so the one named register is source B and, where
                    // rc_we is set, also the destination.
                    dout.decode_rc = (ushort)getBits(din.data_in, 11 - 3, 3);
                    dout.decode_rb = (ushort)getBits(din.data_in, 11 - 3, 3);
                    // ra is 0 because operand A is taken from the immediate, as imm_a below says.
                    dout.decode_ra = (ushort)(0);
                    // The low 8 bits sit under the extension shifted by 8. Example: 0x7805 then
                    // 0x1134 (addi, register 1, low byte 0x34) gives 0x34 | 0x005 << 8 = 0x0534;
                    // without the prefix it is 0x0034. The ushort cast keeps only 16 bits, so only
                    // the extension's low 8 bits reach the result.
                    dout.decode_imm = (ushort)((getBits(din.data_in, 0, 8) << 0) | m_CurrentDiextended << 8);
                    // Tells s3 to put decode_imm in place of the value read from register ra.
                    dout.decode_imm_a = true;
                    #endregion
                    break;

                case 1:
                    {
                        // Bit 14 splits the 10 formats (three-register and short-immediate) from
                        // the 11 formats (branches and the 1111 group).
                        switch (getBits(din.data_in, 14, 1))
                        {
                            case 0:
                                #region 10**_****_****_****
                                // Bit 13 clear gives the three-register forms; set gives the 3-bit
                                // immediate forms and the 1011 group.
                                if (getBits(din.data_in, 13, 1) == 0)
                                {
                                    #region 100*_****_****_****
                                    // Bits 12 to 9 give a 4-bit opcode; values 13 to 15 are
                                    // illegal and leave decode_rc_we false, so they write no
                                    // register.
                                    switch (getBits(din.data_in, 9, 4))
                                    {
                                        case 0:
                                            dout.decode_opcode = opcode_t.ope_add; dout.decode_rc_we = true;
                                            break;

                                        case 1:
                                            dout.decode_opcode = opcode_t.ope_sub; dout.decode_rc_we = true;
                                            break;

                                        case 2:
                                            dout.decode_opcode = opcode_t.ope_lsr; dout.decode_rc_we = true;
                                            break;

                                        case 3:
                                            dout.decode_opcode = opcode_t.ope_asr; dout.decode_rc_we = true;
                                            break;

                                        case 4:
                                            dout.decode_opcode = opcode_t.ope_mul; dout.decode_rc_we = true;
                                            break;

                                        case 5:
                                            dout.decode_opcode = opcode_t.ope_addt; dout.decode_rc_we = true;
                                            break;

                                        case 6:
                                            dout.decode_opcode = opcode_t.ope_subt; dout.decode_rc_we = true;
                                            break;

                                        case 7:
                                            dout.decode_opcode = opcode_t.ope_muls; dout.decode_rc_we = true;
                                            break;

                                        case 8:
                                            dout.decode_opcode = opcode_t.ope_movets; dout.decode_rc_we = true;
                                            break;

                                        case 9:
                                            dout.decode_opcode = opcode_t.ope_and; dout.decode_rc_we = true;
                                            break;

                                        case 10:
                                            dout.decode_opcode = opcode_t.ope_or; dout.decode_rc_we = true;
                                            break;

                                        case 11:
                                            dout.decode_opcode = opcode_t.ope_xor; dout.decode_rc_we = true;
                                            break;

                                        case 12:
                                            dout.decode_opcode = opcode_t.ope_bic; dout.decode_rc_we = true;
                                            break;

                                        case 13:
                                            dout.decode_opcode = opcode_t.ope_illegal;
                                            break;

                                        case 14:
                                            dout.decode_opcode = opcode_t.ope_illegal;
                                            break;

                                        case 15:
                                            dout.decode_opcode = opcode_t.ope_illegal;
                                            break;

                                        default:
                                            break;
                                    }
                                    // Format 100o ooor rrbb baaa. Example: 0x8053 has opcode 0
                                    // (add), rc 1 from bits 8 to 6, rb 2 from bits 5 to 3 and ra 3
                                    // from bits 2 to 0.
                                    dout.decode_rc = getBits(din.data_in, 6, 3);
                                    dout.decode_rb = getBits(din.data_in, 3, 3);
                                    dout.decode_ra = getBits(din.data_in, 0, 3);
                                    // No immediate here: operand A comes from register ra. A dexti
                                    // before such a word has no effect on it, and the stored
                                    // extension is still used up by the shift at the top of the
                                    // call.
                                    dout.decode_imm = (ushort)(0);
                                    dout.decode_imm_a = false;
                                    #endregion
                                }
                                else
                                {
                                    #region 101*_****_****_****
                                    // Bit 12 clear gives the 1010 short-immediate ALU forms; set
                                    // gives the 1011 group.
                                    switch (getBits(din.data_in, 12, 1))
                                    {
                                        case 0:
                                            #region 1010_****_****_****
                                            // Bits 11 to 9 give a 3-bit opcode; value 7 is
                                            // illegal.
                                            switch (getBits(din.data_in, 9, 3))
                                            {
                                                case 0:
                                                    dout.decode_opcode = opcode_t.ope_addqi;
                                                    dout.decode_rc_we = true;
                                                    break;

                                                case 1:
                                                    dout.decode_opcode = opcode_t.ope_subqi;
                                                    dout.decode_rc_we = true;
                                                    break;

                                                case 2:
                                                    dout.decode_opcode = opcode_t.ope_lsrqi;
                                                    dout.decode_rc_we = true;
                                                    break;

                                                case 3:
                                                    dout.decode_opcode = opcode_t.ope_asrqi;
                                                    dout.decode_rc_we = true;
                                                    break;

                                                case 4:
                                                    dout.decode_opcode = opcode_t.ope_mulqi; dout.decode_rc_we = true;
                                                    break;

                                                case 5:
                                                    dout.decode_opcode = opcode_t.ope_addtqi; dout.decode_rc_we = true;
                                                    break;

                                                case 6:
                                                    dout.decode_opcode = opcode_t.ope_subtqi; dout.decode_rc_we = true;
                                                    break;

                                                case 7:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                default:
                                                    break;
                                            }
                                            // Same rc and rb positions as the three-register
                                            // format; the bits that held ra now hold the
                                            // immediate.
                                            dout.decode_rc = getBits(din.data_in, 6, 3);
                                            dout.decode_rb = getBits(din.data_in, 3, 3);
                                            dout.decode_ra = 0;
                                            // Three literal bits sit under the extension shifted
                                            // by 3: extension 5 and low bits 2 give 2 | 5 << 3 =
                                            // 0x2A = 42. Without a prefix the range is 0 to 7. 11
                                            // + 3 = 14 bits fits a ushort, so the whole extension
                                            // survives the cast.
                                            dout.decode_imm = (ushort)((getBits(din.data_in, 0, 3) << 0) | m_CurrentDiextended << 3);
                                            // The immediate stands in for operand A, which is why
                                            // ra was set to 0.
                                            dout.decode_imm_a = true;
                                            #endregion
                                            break;

                                        case 1:
                                            #region 1011_****_****_****
                                            // Only value 0 of bits 11 to 9 names an operation
                                            // (edrqldi); the other seven are illegal.
                                            switch (getBits(din.data_in, 9, 3))
                                            {
                                                case 0:
                                                    dout.decode_opcode = opcode_t.ope_edrqldi;
                                                    break;

                                                case 1:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                case 2:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                case 3:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                case 4:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                case 5:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                case 6:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                case 7:
                                                    dout.decode_opcode = opcode_t.ope_illegal;
                                                    break;

                                                default:
                                                    break;
                                            }
                                            // rc is 0 and no register is written; the two source
                                            // registers sit 3 bits higher than in 1010, rb at bits
                                            // 8 to 6 and ra at bits 5 to 3.
                                            dout.decode_rc = 0;
                                            dout.decode_rb = getBits(din.data_in, 6, 3);
                                            dout.decode_ra = getBits(din.data_in, 3, 3);
                                            // The immediate is built exactly as in 1010, extension
                                            // included, but imm_a stays false, so s3 reads ra for
                                            // operand A and the immediate reaches later stages
                                            // only through simm.
                                            dout.decode_imm = (ushort)((getBits(din.data_in, 0, 3) << 0) | m_CurrentDiextended << 3);
                                            dout.decode_imm_a = false;
                                            #endregion
                                            break;

                                        default:
                                            break;
                                    }
                                    #endregion
                                }
                                break;
                            #endregion

                            case 1:
                                #region 11**_****_****_****
                                // Bits 13 and 12 both set select the 1111 group; the other three
                                // values of that pair are the branch forms in the else branch.
                                if (getBits(din.data_in, 12, 2) == 3)
                                {
                                    #region 1111_****_****_****
                                    // Bit 11 clear gives the 5-bit opcode group; set leads to
                                    // three subgroups tested from the most specific pattern down.
                                    if (getBits(din.data_in, 11, 1) == 0)
                                    {
                                        #region 1111_0***_****_****
                                        // Bits 10 to 6 give a 5-bit opcode. Values 15, 19, 23, 27
                                        // and 31 are not listed and fall to default as illegal,
                                        // unlike the other switches, which name each illegal
                                        // value.
                                        switch (getBits(din.data_in, 6, 5))
                                        {
                                            case 0:
                                                dout.decode_opcode = opcode_t.ope_cmpeq;
                                                break;
                                            case 4:
                                                dout.decode_opcode = opcode_t.ope_cmplo;
                                                break;
                                            case 8:
                                                dout.decode_opcode = opcode_t.ope_cmplos;
                                                break;
                                            case 12:
                                                dout.decode_opcode = opcode_t.ope_espage;
                                                break;
                                            case 16:
                                                dout.decode_opcode = opcode_t.ope_swp; dout.decode_rc_we = true;
                                                break;
                                            case 20:
                                                dout.decode_opcode = opcode_t.ope_swptc; dout.decode_rc_we = true;
                                                break;
                                            case 24:
                                                dout.decode_opcode = opcode_t.ope_st;
                                                break;
                                            case 28:
                                                dout.decode_opcode = opcode_t.ope_stinc; dout.decode_rc_we = true;
                                                break;
                                            case 1:
                                                dout.decode_opcode = opcode_t.ope_bffo; dout.decode_rc_we = true;
                                                break;
                                            case 5:
                                                dout.decode_opcode = opcode_t.ope_bset; dout.decode_rc_we = true;
                                                break;
                                            case 9:
                                                dout.decode_opcode = opcode_t.ope_bclr; dout.decode_rc_we = true;
                                                break;
                                            case 13:
                                                dout.decode_opcode = opcode_t.ope_cmple;
                                                break;
                                            case 17:
                                                dout.decode_opcode = opcode_t.ope_cmples;
                                                break;
                                            case 21:
                                                dout.decode_opcode = opcode_t.ope_rqld;
                                                break;
                                            case 25:
                                                dout.decode_opcode = opcode_t.ope_extb; dout.decode_rc_we = true;
                                                break;
                                            case 29:
                                                dout.decode_opcode = opcode_t.ope_stwo;
                                                break;
                                            case 2:
                                                dout.decode_opcode = opcode_t.ope_andts; dout.decode_rc_we = true;
                                                break;
                                            case 6:
                                                dout.decode_opcode = opcode_t.ope_orts; dout.decode_rc_we = true;
                                                break;
                                            case 10:
                                                dout.decode_opcode = opcode_t.ope_xorts; dout.decode_rc_we = true;
                                                break;
                                            case 14:
                                                dout.decode_opcode = opcode_t.ope_bicts; dout.decode_rc_we = true;
                                                break;
                                            case 18:
                                                dout.decode_opcode = opcode_t.ope_lsrts; dout.decode_rc_we = true;
                                                break;
                                            case 22:
                                                dout.decode_opcode = opcode_t.ope_asrts; dout.decode_rc_we = true;
                                                break;
                                            case 26:
                                                dout.decode_opcode = opcode_t.ope_mults; dout.decode_rc_we = true;
                                                break;
                                            case 30:
                                                dout.decode_opcode = opcode_t.ope_mulsts; dout.decode_rc_we = true;
                                                break;
                                            case 3:
                                                dout.decode_opcode = opcode_t.ope_erqldi;
                                                break;
                                            case 7:
                                                dout.decode_opcode = opcode_t.ope_ssto;
                                                break;
                                            case 11:
                                                dout.decode_opcode = opcode_t.ope_udivinit;
                                                break;
                                            default:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                        }
                                        // Bits 7 and 6 are the opcode's two low bits, so every
                                        // opcode equal to 3 modulo 4 (erqldi 3, ssto 7, udivinit
                                        // 11 and the illegal ones) uses the immediate layout
                                        // instead of registers. Example: 0xF0C5 gives opcode 3
                                        // (erqldi) and low bits 000101 = 5.
                                        if (getBits(din.data_in, 6, 2) == 3)
                                        {
                                            //L shift
                                            dout.decode_rc = (ushort)0;
                                            dout.decode_rb = (ushort)0;
                                            dout.decode_ra = (ushort)0;
                                            // 6 literal bits sit under the extension shifted by 6:
                                            // extension 1 and low bits 5 give 0x45. 6 + 11 = 17
                                            // bits, so the ushort cast drops the extension's top
                                            // bit.
                                            dout.decode_imm = (ushort)((getBits(din.data_in, 0, 6) << 0) | m_CurrentDiextended << 6);
                                            dout.decode_imm_a = true;
                                        }
                                        else
                                        {
                                            // Two-register layout: bits 5 to 3 go to both rc and
                                            // rb, so opcodes with rc_we set, such as bset or swp,
                                            // write their result back into that source register;
                                            // ra comes from bits 2 to 0.
                                            dout.decode_rc = getBits(din.data_in, 3, 3);
                                            dout.decode_rb = getBits(din.data_in, 3, 3);
                                            dout.decode_ra = getBits(din.data_in, 0, 3);
                                            dout.decode_imm = (ushort)(0);
                                            dout.decode_imm_a = false;
                                        }
                                        #endregion
                                    }
                                    else if (getBits(din.data_in, 4, 7) == 0x7F)
                                    {
                                        #region 1111_1111_1111_****
                                        // The 0x7F test has to come before the bits 10 to 8 test,
                                        // because these words also have bits 10 to 8 set;
                                        // otherwise 0xFFFF (nop) would reach the next switch with
                                        // bits 7 to 3 equal to 31 and decode as illegal. Here bits
                                        // 3 to 0 give sixteen operations with no operands.
                                        switch (getBits(din.data_in, 0, 4))
                                        {
                                            case 0:
                                                dout.decode_opcode = opcode_t.ope_rqpop;
                                                break;
                                            case 1:
                                                dout.decode_opcode = opcode_t.ope_cli;
                                                break;
                                            case 2:
                                                dout.decode_opcode = opcode_t.ope_sei;
                                                break;
                                            case 3:
                                                dout.decode_opcode = opcode_t.ope_rti;
                                                break;
                                            case 4:
                                                dout.decode_opcode = opcode_t.ope_tnt;
                                                break;
                                            case 5:
                                                dout.decode_opcode = opcode_t.ope_vtt;
                                                break;
                                            case 6:
                                                dout.decode_opcode = opcode_t.ope_exl2derqld;
                                                break;
                                            case 7:
                                                dout.decode_opcode = opcode_t.ope_epushsadrl;
                                                break;
                                            case 8:
                                                dout.decode_opcode = opcode_t.ope_epushsadrh;
                                                break;
                                            case 9:
                                                dout.decode_opcode = opcode_t.ope_epopsadrl;
                                                break;
                                            case 10:
                                                dout.decode_opcode = opcode_t.ope_epopsadrh;
                                                break;
                                            case 11:
                                                dout.decode_opcode = opcode_t.ope_udivstep;
                                                break;
                                            case 12:
                                                dout.decode_opcode = opcode_t.ope_exl2den;
                                                break;
                                            case 13:
                                                dout.decode_opcode = opcode_t.ope_exl2denerqld;
                                                break;
                                            case 14:
                                                dout.decode_opcode = opcode_t.ope_dump;
                                                break;
                                            case 15:
                                                dout.decode_opcode = opcode_t.ope_nop;
                                                break;
                                            default:
                                                break;
                                        }
                                        // No operands: every index is 0, so s3 still reads
                                        // register 0 for both A and B, and none of these opcodes
                                        // sets rc_we.
                                        dout.decode_rc = (ushort)0;
                                        dout.decode_rb = (ushort)0;
                                        dout.decode_ra = (ushort)0;
                                        dout.decode_imm = (ushort)0;
                                        dout.decode_imm_a = false;
                                        #endregion
                                    }
                                    else if (getBits(din.data_in, 8, 3) == 7)
                                    {
                                        #region 1111_1111_****_****
                                        // Words with bits 10 to 8 all set but bits 7 to 4 not all
                                        // set take a 5-bit opcode from bits 7 to 3. Odd values
                                        // from 11 to 27 are illegal, interleaved with the divide
                                        // operations on the even values.
                                        switch (getBits(din.data_in, 3, 5))
                                        {
                                            case 0:
                                                dout.decode_opcode = opcode_t.ope_eld; dout.decode_rc_we = true;
                                                break;
                                            case 1:
                                                dout.decode_opcode = opcode_t.ope_setsp;
                                                break;
                                            case 2:
                                                dout.decode_opcode = opcode_t.ope_push;
                                                break;
                                            case 3:
                                                dout.decode_opcode = opcode_t.ope_erqldb;
                                                break;
                                            case 4:
                                                dout.decode_opcode = opcode_t.ope_gmulhi; dout.decode_rc_we = true;
                                                break;
                                            case 5:
                                                dout.decode_opcode = opcode_t.ope_jmpts;
                                                break;
                                            case 6:
                                                dout.decode_opcode = opcode_t.ope_ld_pop; dout.decode_rc_we = true;
                                                break;
                                            case 7:
                                                dout.decode_opcode = opcode_t.ope_jmptc;
                                                break;
                                            case 8:
                                                dout.decode_opcode = opcode_t.ope_poparqp; dout.decode_rc_we = true;
                                                break;
                                            case 9:
                                                dout.decode_opcode = opcode_t.ope_negts; dout.decode_rc_we = true;
                                                break;
                                            case 10:
                                                dout.decode_opcode = opcode_t.ope_neg; dout.decode_rc_we = true;
                                                break;
                                            case 11:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 12:
                                                dout.decode_opcode = opcode_t.ope_udivgq; dout.decode_rc_we = true;
                                                break;
                                            case 13:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 14:
                                                dout.decode_opcode = opcode_t.ope_udivgr; dout.decode_rc_we = true;
                                                break;
                                            case 15:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 16:
                                                dout.decode_opcode = opcode_t.ope_udivgqh; dout.decode_rc_we = true;
                                                break;
                                            case 17:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 18:
                                                dout.decode_opcode = opcode_t.ope_udivgrh; dout.decode_rc_we = true;
                                                break;
                                            case 19:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 20:
                                                dout.decode_opcode = opcode_t.ope_udivsdd;
                                                break;
                                            case 21:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 22:
                                                dout.decode_opcode = opcode_t.ope_udivsdv;
                                                break;
                                            case 23:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 24:
                                                dout.decode_opcode = opcode_t.ope_udivsddh;
                                                break;
                                            case 25:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 26:
                                                dout.decode_opcode = opcode_t.ope_udivsdvh;
                                                break;
                                            case 27:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 28:
                                                dout.decode_opcode = opcode_t.ope_erqld;
                                                break;
                                            case 29:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 30:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 31:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            default:
                                                break;
                                        }
                                        // A single register field at bits 2 to 0 is copied to rc,
                                        // rb and ra, so that one register is source A, source B
                                        // and, for the cases that set rc_we, the destination.
                                        dout.decode_rc = (ushort)getBits(din.data_in, 0, 3);
                                        dout.decode_rb = (ushort)getBits(din.data_in, 0, 3);
                                        dout.decode_ra = (ushort)getBits(din.data_in, 0, 3);
                                        dout.decode_imm = (ushort)0;
                                        dout.decode_imm_a = false;
                                        #endregion
                                    }
                                    else
                                    {
                                        #region 1111_1***_****_****
                                        // Remaining 1111_1 words (bits 10 to 8 from 0 to 6, since
                                        // 7 was taken above) use bits 10 to 8 as a 3-bit opcode;
                                        // values 0 to 2 are illegal.
                                        switch (getBits(din.data_in, 8, 3))
                                        {
                                            case 0:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 1:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 2:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            case 3:
                                                dout.decode_opcode = opcode_t.ope_est;
                                                break;
                                            case 4:
                                                dout.decode_opcode = opcode_t.ope_estts;
                                                break;
                                            case 5:
                                                dout.decode_opcode = opcode_t.ope_getssr; dout.decode_rc_we = true;
                                                break;
                                            case 6:
                                                dout.decode_opcode = opcode_t.ope_setssr;
                                                break;
                                            case 7:
                                                dout.decode_opcode = opcode_t.ope_illegal;
                                                break;
                                            default:
                                                break;
                                        }
                                        // rc and rb share bits 5 to 3, so getssr writes its result
                                        // to that register; ra is 0 because the immediate replaces
                                        // operand A.
                                        dout.decode_rc = getBits(din.data_in, 3, 3);
                                        dout.decode_rb = getBits(din.data_in, 3, 3);
                                        dout.decode_ra = 0;
                                        // Same 3-bit immediate and extension shift as the 1010
                                        // group: extension 2 and low bits 7 give 7 | 2 << 3 =
                                        // 0x17.
                                        dout.decode_imm = (ushort)((getBits(din.data_in, 0, 3) << 0) | m_CurrentDiextended << 3);
                                        dout.decode_imm_a = true;
                                        #endregion
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region 11xx_****_****_**** (branches)
                                    // Bits 13 and 12 give 0 br, 1 brts, 2 brtc; value 3 never
                                    // reaches here, because the if above sent it to the 1111
                                    // group.
                                    switch (getBits(din.data_in, 12, 2))
                                    {
                                        case 0:
                                            dout.decode_opcode = opcode_t.ope_br;
                                            break;
                                        case 1:
                                            dout.decode_opcode = opcode_t.ope_brts;
                                            break;
                                        case 2:
                                            dout.decode_opcode = opcode_t.ope_brtc;
                                            break;
                                        default:
                                            break;
                                    }
                                    // Branches name no register and set no rc_we, so all three
                                    // indices are zeroed.
                                    dout.decode_rc = (ushort)0;
                                    dout.decode_rb = (ushort)0;
                                    dout.decode_ra = (ushort)0;
                                    // The 12-bit immediate comes from bits 11 to 0 with no
                                    // extension: 0xC123 decodes as br with 0x123. A dexti before a
                                    // branch is used up without effect.
                                    dout.decode_imm = (ushort)getBits(din.data_in, 0, 12);
                                    dout.decode_imm_a = true;
                                    #endregion
                                }
                                #endregion
                                break;

                            default:
                                break;
                        }
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
