/*
 * Carries one instruction of a 16-bit instruction set through assembly or disassembly. To
 * assemble, parse_check matches a source line against the ordered regexes and copies the base
 * word, encoding form and hazard flags of the table entry that fits the operand shape. setupLabel
 * then records the label at the assigned pc, checkResolveImm resolves and range-checks the
 * immediate once all labels exist, and generate ORs the fields into the base word. To disassemble,
 * decode fills the same fields from a word's bit groups for trace to print. checkHazard compares
 * the copied flags of neighbouring instances, and the static regex list and opcode table are built
 * on first construction.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using xcore_tools.Common;
using xcore_tools.Data;
using xcore_tools;

namespace ucore_assembler_library.Data
{
    /// <summary>
    /// One instance holds one parsed or decoded instruction, plus its hazard flags and pc. The
    /// pattern and opcode tables are static and shared by all instances.
    /// </summary>
    [Serializable]
    public class Opcode : bitExtraction, IOpcode<ushort>
    {
        public enum hazardCheckType_t
        {
            REG_REQUEST_LOAD = 0,
            IRQ_COMPATIBLE_DELAY_SLOTS = 1,
            STALL_HAZARD = 2
        }

        /// <summary>
        /// Each value fixes where generate places the register and immediate fields, how trace
        /// prints them, which width checkResolveImm enforces and which fields checkHazard reads
        /// from the following instruction.
        /// </summary>
        public enum paramEncodeType_t
        {
            /// <summary>
            /// Takes no operand, so generate returns the table's base word unchanged, as for nop at
            /// $FFFF.
            /// </summary>
            empty = 0,
            /// <summary>
            /// One register in bits 10..8 and an 8-bit immediate in bits 7..0. Every table row with
            /// bit 15 clear uses this form, except dexti.
            /// </summary>
            dc_imm8,
            /// <summary>
            /// Three registers at bits 8..6, 5..3 and 2..0, filled in source order from m_reg3,
            /// m_reg2 and m_reg1.
            /// </summary>
            dc_db_da,
            /// <summary>
            /// Two registers at bits 8..6 and 5..3, plus a 3-bit immediate in bits 2..0.
            /// </summary>
            dc_db_imm3,
            /// <summary>
            /// Two registers at bits 5..3 and 2..0.
            /// </summary>
            db_da,
            /// <summary>
            /// Only a 6-bit immediate in bits 5..0, which checkResolveImm checks as signed.
            /// </summary>
            imm6,
            /// <summary>
            /// One register in bits 5..3 and a 3-bit immediate in bits 2..0.
            /// </summary>
            db_imm3,
            /// <summary>
            /// One register in bits 2..0.
            /// </summary>
            da,
            /// <summary>
            /// An 11-bit immediate in bits 10..0. Only dexti uses this form.
            /// </summary>
            imm11,
            /// <summary>
            /// A 12-bit immediate in bits 11..0. The branches store a pc-relative offset here when
            /// given a label.
            /// </summary>
            imm12,
            /// <summary>
            /// A full data word. Negative values down to -32768 are accepted and folded into 16
            /// bits.
            /// </summary>
            imm16,
            /// <summary>
            /// A full data word written with worduc. It is truncated to 16 bits and never
            /// range-checked.
            /// </summary>
            imm16uc
        }

        /// <summary>
        /// Operand shape of a source line as recognised by the regex list. findOpcode maps each
        /// shape to an encoding form through isParsePatterParamCompatible.
        /// </summary>
        public enum patternType_t
        {
            /// <summary>
            /// A blank line, a comment or a label alone. parse_check skips the opcode lookup for
            /// this shape.
            /// </summary>
            pt_empty = 0,
            /// <summary>
            /// A mnemonic with no operand.
            /// </summary>
            pt_opcode,
            /// <summary>
            /// One register and one immediate. This shape fits both dc_imm8 and db_imm3 rows.
            /// </summary>
            pt_opcode_reg_imm,
            /// <summary>
            /// A register alone.
            /// </summary>
            pt_opcode_reg,
            pt_opcode_reg_reg,
            pt_opcode_reg_reg_reg,
            /// <summary>
            /// Two registers and then an immediate.
            /// </summary>
            pt_opcode_reg_reg_imm,
            /// <summary>
            /// A single immediate or label, as used by the branches, dexti, the imm6 rows and data
            /// words.
            /// </summary>
            pt_opcode_imm
        }


         // Regex
        private const String m_pattern_empty = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// A label must start in the first column with a letter and have at least two characters,
        /// and a mnemonic needs whitespace before it. A mnemonic written in the first column is
        /// therefore taken as a label or rejected. The mnemonic class admits only letters,
        /// underscore and the digit 2.
        /// </summary>
        private const String m_pattern_opcode = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]+(?<opcode>[A-Za-z_2]+)[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// A register is r or R followed by any count of digits. parse_check enforces the range
        /// 0..7 afterwards.
        /// </summary>
        private const String m_pattern_opcode_reg = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]+(?<opcode>[A-Za-z_2]+)[\s]+(?<reg3>[rR][0-9]+)[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// Whitespace around the comma is optional, so "cmpeq r1 , r2" and "cmpeq r1,r2" both
        /// match.
        /// </summary>
        private const String m_pattern_opcode_reg_reg = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]+(?<opcode>[A-Za-z_2]+)[\s]+(?<reg3>[rR][0-9]+)[\s]*,[\s]*(?<reg2>[rR][0-9]+)[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// Operand order in the text fixes the fields. The first operand goes to reg3, the second
        /// to reg2 and the third to reg1.
        /// </summary>
        private const String m_pattern_opcode_reg_reg_reg = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]+(?<opcode>[A-Za-z_2]+)[\s]+(?<reg3>[rR][0-9]+)[\s]*,[\s]*(?<reg2>[rR][0-9]+)[\s]*,[\s]*(?<reg1>[rR][0-9]+)[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// The immediate text may hold &gt;, +, -, %, $, letters and digits, but no spaces. Unlike
        /// the two patterns below, it admits no quote character. checkResolveImm decides later
        /// whether the text is a label or a number.
        /// </summary>
        private const String m_pattern_opcode_reg_reg_imm = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]+(?<opcode>[A-Za-z_2]+)[\s]+(?<reg3>[rR][0-9]+)[\s]*,[\s]*(?<reg2>[rR][0-9]+)[\s]*,[\s]*(?<imm>[\>\+\-%$A-Za-z0-9]+)[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// A second operand spelled like a register never reaches this pattern, because the reg/reg
        /// pattern earlier in the list matches first.
        /// </summary>
        private const String m_pattern_opcode_reg_imm = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]+(?<opcode>[A-Za-z_2]+)[\s]+(?<reg3>[rR][0-9]+)[\s]*,[\s]*(?<imm>[\'\>\+\-%$A-Za-z0-9]+)[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// Used for branch targets, dexti, the imm6 rows and word or worduc data, all of which take
        /// one operand.
        /// </summary>
        private const String m_pattern_opcode_imm = @"^(?<label>[A-Za-z]+[A-Za-z0-9_]+)?[\s]+(?<opcode>[A-Za-z_2]+)[\s]+(?<imm>[\'\>\+\-%$A-Za-z0-9]+)[\s]*(?<comment>;[^\n]*)?$";

        /// <summary>
        /// Matches label operands with optional shift prefixes in front. Even so, the prefixes are
        /// stripped in a fixed order in checkResolveImm.
        /// </summary>
        private static Regex m_immRegex = new Regex(@"^([>]*|[3>]*|[6>]*)[A-Za-z]+[A-Za-z0-9_]+$", RegexOptions.Compiled);

        /// <summary>
        /// Filled once by initPatterns in priority order and read by parse_check. It stays null
        /// until the first Opcode is constructed.
        /// </summary>
        private static List<parsePattern<patternType_t>> m_parsePatterns = null;

        /// <summary>
        /// Label table shared with the caller through labelDictonary. setupLabel inserts into it
        /// and checkResolveImm searches it, so it must be assigned before either is called.
        /// </summary>
        private Labels m_labels;
        /// <summary>
        /// The printer is left out of serialization. Only the constructor assigns it, and
        /// checkResolveImm calls it to log each resolved label.
        /// </summary>
        [NonSerialized]
        private IPrint m_iprint;

        // HSC Data
        private Line m_line;
        /// <summary>
        /// Label text from the parse regex, with at least two characters when present. decode and
        /// binary lines clear it.
        /// </summary>
        private String m_labelName;
        /// <summary>
        /// Comment text including its leading semicolon, because the regex group starts at the ";".
        /// trace appends it unchanged.
        /// </summary>
        private String m_comment;
        /// <summary>
        /// Taken from the table row in parse_check or set by decode. It selects the field layout in
        /// generate, trace, checkResolveImm and checkHazard.
        /// </summary>
        private paramEncodeType_t m_opcodeParamType;

        /// <summary>
        /// The mnemonic exactly as written in the source or as named by decode. It is empty for
        /// blank, label-only and binary lines.
        /// </summary>
        private String m_opcodeName;

        // Encode
        private UInt32 m_reg3;
        /// <summary>
        /// The three register fields hold 0..7 after parse_check. The first source operand lands in
        /// m_reg3, the second in m_reg2 and the third in m_reg1, and generate masks each to three
        /// bits.
        /// </summary>
        private UInt32 m_reg2;
        private UInt32 m_reg1;
        /// <summary>
        /// Raw immediate text from the parse regex. checkResolveImm strips shift prefixes from it
        /// in place, so after resolution it holds only the label name.
        /// </summary>
        private String m_immText;
        /// <summary>
        /// Kept signed so that negative source values survive until the range check. For imm16,
        /// that check folds them into 16 bits.
        /// </summary>
        private Int32 m_immValue;
        /// <summary>
        /// Base word of the matched table row. generate starts from it and ORs in the operand
        /// fields.
        /// </summary>
        private UInt16 m_opcodeData;

        // Hazard Detecte
        private UInt32 m_pc;

        // Special disassembler
        private Boolean m_writeBack;
        /// <summary>
        /// These flags are copied from the table row in parse_check. checkHazard reads them on this
        /// instance and on the ones that follow it.
        /// </summary>
        private Boolean m_tout;
        private Boolean m_requestData;
        private Boolean m_irqInjectable;
        private Boolean m_canStall;
        private Boolean m_accessIMem;

        /// <summary>
        /// Non-null only after parse_check has taken a binary line. isBinary, lengthBinary and
        /// dataBinary all read it.
        /// </summary>
        private UInt16[] m_binary;

        /// <summary>
        /// One row of the opcode table: the mnemonic, the encoding form, the base word and the six
        /// hazard flags that parse_check copies into an Opcode.
        /// </summary>
        public class opcodeDefinition
        {
            private paramEncodeType_t m_paramEncodeType;
            private UInt16 m_opcodeData;
            private String m_name;
            private Boolean m_writeBack;
            private Boolean m_tout;
            private Boolean m_requestData;
            private Boolean m_irqInjectable;
            private Boolean m_canStall;
            private Boolean m_accessIMem;
            
            /// <summary>
            /// The flags after the base word default to false, so a table row lists flags only up
            /// to the last one it sets.
            /// </summary>
            public opcodeDefinition(String iname, paramEncodeType_t iparamEncodeType, UInt16 iopcodeData, Boolean iwriteBack = false, Boolean itout = false, Boolean irequestData = false, Boolean iirqInjectable = false, Boolean icanStall = false, Boolean iaccessIMem = false)
            {
                name = iname;
                opcodeData = iopcodeData;
                paramEncodeType = iparamEncodeType;
                writeBack = iwriteBack;
                tout = itout;
                requestData = irequestData;
                irqInjectable = iirqInjectable;
                canStall = icanStall;
                accessIMem = iaccessIMem;
            }

            public paramEncodeType_t paramEncodeType
            {
                get { return m_paramEncodeType; }
                set { m_paramEncodeType = value; }
            }

            public UInt16 opcodeData
            {
                get { return m_opcodeData; }
                set { m_opcodeData = value; }
            }

            public String name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public Boolean writeBack
            {
                get { return m_writeBack; }
                set { m_writeBack = value; }
            }


            public Boolean tout
            {
                get { return m_tout; }
                set { m_tout = value; }
            }

            public Boolean requestData
            {
                get { return m_requestData; }
                set { m_requestData = value; }
            }

            public Boolean irqInjectable
            {
                get { return m_irqInjectable; }
                set { m_irqInjectable = value; }
            }

            public Boolean canStall
            {
                get { return m_canStall; }
                set { m_canStall = value; }
            }

            public Boolean accessIMem
            {
                get { return m_accessIMem; }
                set { m_accessIMem = value; }
            }
        }

        /// <summary>
        /// Keyed by mnemonic. Each value is a list, so one name could hold several encodings picked
        /// by operand shape, though every name added in initOpcodes has exactly one row.
        /// </summary>
        private static SortedDictionary<String, List<opcodeDefinition>> m_opcodes = null;

        /// <summary>
        /// Only the first construction builds the static pattern and opcode tables. Later
        /// constructions find them non-null and reuse them.
        /// </summary>
        public Opcode(IPrint iprint)
        {
            m_iprint = iprint;
            // A new instance starts as a non-binary line.
            m_binary = null;
            initPatterns();
            initOpcodes();
        }

        /// <summary>
        /// Returns true and fills in the message for the first hazard found between this
        /// instruction and those after it in data. Each higher warningLevel adds more checks to the
        /// ones below it. Because warningLevel is unsigned, the level-0 check always runs.
        /// </summary>
        public Boolean checkHazard(UInt32 warningLevel, List<IOpcode<UInt16>> data, int index, out String message)
        {
            // Stays empty when no hazard is found.
            message = "";

            // REG Request Load Hazard
            if (warningLevel>=0)
            {
                // Exception check if index +1 out of range
                if((index+1) >= data.Count) return false;

                // Every entry is cast to Opcode, so the list must hold only Opcode instances. When
                // this entry is last, the method has already returned false above, so no level
                // runs for it.
                Opcode iop_next = (Opcode)data[index+1];

                // Only an instruction that writes a register can set up a read-after-write
                // conflict with the next one.
                if(m_writeBack)
                {
                    // Only the destination register of the current instruction is compared. The
                    // next instruction's source fields depend on its encoding, and 255 marks "no
                    // register to test".
                    UInt32 reg3_test = m_reg3 & 0x7;
                    UInt32 reg2_test = 255;
                    UInt32 reg1_test = 255;

                    // For example, take movei r2,$41 followed by add r3,r2,r1. reg3_test is 2, and
                    // the dc_db_da case sets reg2_test to 2, so the first test below reports r2.
                    switch(iop_next.m_opcodeParamType)
                    {
                        // The single register of an imm8 form is tested, so movei r1,5 followed by
                        // addi r1,1 is reported.
                        case paramEncodeType_t.dc_imm8:
                            reg2_test = iop_next.m_reg3 & 0x7;
                            break;
                        // Both source registers of a three-register form are tested. Its
                        // destination in m_reg3 is not.
                        case paramEncodeType_t.dc_db_da:
                            reg2_test = iop_next.m_reg2 & 0x7;
                            reg1_test = iop_next.m_reg1 & 0x7;
                            break;
                        case paramEncodeType_t.dc_db_imm3:
                            // In a three-operand form with an immediate, only the middle register
                            // (m_reg2) is read as a source. It is tested through the reg1 slot.
                            reg1_test = iop_next.m_reg2 & 0x7;
                            break;
                        // Both registers of a two-register form are tested.
                        case paramEncodeType_t.db_da:
                            reg2_test = iop_next.m_reg3 & 0x7;
                            reg1_test = iop_next.m_reg2 & 0x7;
                            break;
                        // The one register of a db_imm3 form is tested.
                        case paramEncodeType_t.db_imm3:
                            reg1_test = iop_next.m_reg3 & 0x7;
                            break;
                        // The one register of a da form, such as push r1 or jmpts r1, is tested.
                        case paramEncodeType_t.da:
                            reg1_test = iop_next.m_reg3 & 0x7;
                            break;
                        // Encodings with no register operand can never conflict, so both test
                        // values stay at 255.
                        default: // del, del + imm11, del + imm12, del + imm16, del + imm16_uc, del + imm6
                            break;
                    }

                    // reg2_test is tested before reg1_test. Either match gives the same message
                    // and ends the check.
                    if ((reg2_test != 255) && (reg2_test == reg3_test))
                    {
                        message = "Warning: Reg/Reqload hazard! Register r" + reg3_test + " has write/read hazard";
                        return true;
                    }

                    if ((reg1_test != 255) && (reg1_test == reg3_test))
                    {
                        message = "Warning: Reg/Reqload hazard! Register r" + reg3_test + " has write/read hazard";
                        return true;
                    }
                }
            }

            // Can Stall Hazard
            if (warningLevel >= 1)
            {
                // Exception check if index +1 out of range
                if ((index + 1) >= data.Count) return false;

                // Reaching this point means a next entry exists, because the level 0 block already
                // returned when it did not.
                Opcode iop_next = (Opcode)data[index + 1];

                // An instruction flagged accessIMem followed by one flagged canStall counts as a
                // stall hazard.
                if(m_accessIMem && iop_next.m_canStall)
                {
                    // For example, pop r1 followed by eld r2 gives this warning. In the table, pop
                    // has accessIMem set and eld has canStall set.
                    message = "Warning: Next instructionhas has stall hazard if access memory from code port";
                    return true;
                }
            }

            // IRQ delay slot
            if(warningLevel>=2)
            {
                // In the table, only jmpi, br, brts, brtc, jmpts and jmptc set irqInjectable, so
                // only these branch forms start the delay-slot scans.
                if (m_irqInjectable)
                {
                    // Exception check if index +4 out of range
                    if ((index + 4) >= data.Count) return false;
                    // A branch within four entries of the end of the list has already returned
                    // false, so none of its slots are scanned.
                    for (int i = 1+index; i <= 4 + index; i++)
                    {
                        Opcode iop = (Opcode)data[i];
                        // Branches in the slots are found by mnemonic text, not by flag. That is
                        // why rti is in the list, though its table row sets no flags.
                        switch (iop.m_opcodeName)
                        {
                            case "rti":
                            case "brtc":
                            case "brts":
                            case "br":
                            case "jmpi":
                            case "jmpts":
                            case "jmptc":
                                // i - index is the slot number, so a br two entries after a jmpi
                                // is reported as "(+2)".
                                message = "Warning: Instruction (+" + (i - index) + ") is branch in branch delay slot (this is very dangerous if irq is enabled)";
                                return true;
                        }
                    }

                    // Request loads are allowed in the first slot at level 2 and are only flagged
                    // from slot +2 to slot +4. Level 3 adds slot +1.
                    for (int i = 2 + index; i <= 4 + index; i++)
                    {
                        // Among the table rows, only rqldi and rqld set requestData.
                        Opcode iop = (Opcode)data[i];
                        if (iop.m_requestData)
                        {
                            message = "Warning: Instruction (+" + (i-index) + ") request load with no chance to load in this delay slot (request load is not safe in delayslot if irq enabled)";
                            return true;
                        }
                    }                 
                }
            }

            // variable condition...
            if (warningLevel >= 3)
            {
                // Level 3 adds checks on top of the lower levels, which have all passed when
                // execution reaches here.
                if(m_irqInjectable)
                {
                    // Exception check if index +4 out of range
                    if ((index + 4) >= data.Count) return false;
                    // This loop covers only slot +1, which is not checked at level 2.
                    for (int i = 1 + index; i <= 1 + index; i++)
                    {
                        Opcode iop = (Opcode)data[i];
                        if (iop.m_requestData)
                        {
                            message = "Warning: Instruction (+" + (i - index) + ") request load (request load is not safe in delayslot if irq enabled)";
                            return true;
                        }
                    }
                }

                int count = data.Count;
                // The check for instructions that use t as output is bounded against count, so it
                // also runs near the end of the list. Like the checks above it looks only at the
                // delay slots of an interruptible branch.
                for (int i = 1 + index; i <= 4 + index; i++)
                {
                    if (m_irqInjectable && i < count)
                    {
                        Opcode iop = (Opcode)data[i];
                        // The table sets tout for the compare rows, tnt, vtt and the add and sub
                        // families, among others. For example, cmpeq r1,r2 in any of the four
                        // slots is reported.
                        if (iop.m_tout)
                        {
                            message = "Warning: Instruction (+" + (i - index) + ") use t as out (t is not safe in delayslot if irq enabled)";
                            return true;
                        }
                    }
                }                
            }

            // No enabled check found a hazard.
            return false;
        }

        /// <summary>
        /// Disassembles one word into the name, registers and immediate value. Any bit pattern not
        /// matched below stays "word" as imm16. The label name is cleared, so trace prints no
        /// label.
        /// </summary>
        public void decode(UInt16 data_in)
        {
            // These defaults survive for any word that no branch below names. For example, a word
            // in the $F000 group with an unlisted selector keeps the name "word", but its operand
            // form is still set further down.
            m_opcodeParamType = paramEncodeType_t.imm16;
            m_opcodeName = "word";
            m_reg3 = 0;
            m_reg2 = 0;
            m_reg1 = 0;
            m_immValue = 0;

            // When bit 15 is clear, the word uses dc_imm8 form: bits 14..11 pick the opcode, bits
            // 10..8 the register and bits 7..0 the immediate. Value 15 is dexti, which uses the 11
            // low bits as its immediate.
            if (extr(data_in, 15) == 0)
            {
                // For example, $0241 yields selector 0 (movei), register 2 and immediate $41. The
                // immediate is read unsigned.
                m_opcodeParamType = paramEncodeType_t.dc_imm8;
                // The register is copied into reg3 and reg2 so that hazard checks and trace find
                // it in either field.
                m_reg3 = extr(data_in, 10, 8);
                m_reg2 = extr(data_in, 10, 8);
                m_reg1 = 0;
                m_immValue = extr(data_in, 7, 0);

                // Selectors 0..15 match the table bases $0000 to $7800 in steps of $800.
                switch (extr(data_in, 14, 11))
                {
                    case 0: m_opcodeName = "movei"; break;
                    case 1: m_opcodeName = "moveih"; break;
                    case 2: m_opcodeName = "addi"; break;
                    case 3: m_opcodeName = "subi"; break;
                    case 4: m_opcodeName = "lsri"; break;
                    case 5: m_opcodeName = "asri"; break;
                    case 6: m_opcodeName = "muli"; break;
                    case 7: m_opcodeName = "cmpeqi"; break;
                    case 8: m_opcodeName = "cmploi"; break;
                    case 9: m_opcodeName = "cmplosi"; break;
                    case 10: m_opcodeName = "gpci"; break;
                    case 11: m_opcodeName = "jmpi"; break;
                    case 12: m_opcodeName = "extri"; break;
                    case 13: m_opcodeName = "rqldi"; break;
                    case 14: m_opcodeName = "getsp"; break;
                    case 15: 
                        m_opcodeName = "dexti";
                        m_opcodeParamType = paramEncodeType_t.imm11;
                        // m_reg3 and m_reg2 keep bits 10..8 from above. For dexti, those bits are
                        // the top three bits of its immediate.
                        m_immValue = extr(data_in, 10, 0);
                        break;            
                }
            }
            else
            {
                // Bits 15..14 = 10 select register forms. Bit 13 picks three registers (clear) or
                // two registers plus a 3-bit immediate (set). Bits 12..9 pick the operation.
                if (extr(data_in, 14) == 0)
                {
                    // For example, $8053 has bit 13 clear and selector 0, which gives add with
                    // fields 1, 2 and 3.
                    if (extr(data_in, 13) == 0)
                    {

                        // The bases are $8000 plus the selector times $200, matching the table
                        // rows from add at $8000 to bic at $9800.
                        switch (extr(data_in, 12, 9))
                        {
                            case 0: m_opcodeName = "add"; break;
                            case 1: m_opcodeName = "sub"; break;
                            case 2: m_opcodeName = "lsr"; break;
                            case 3: m_opcodeName = "asr"; break;
                            case 4: m_opcodeName = "mul"; break;
                            case 5: m_opcodeName = "addt"; break;
                            case 6: m_opcodeName = "subt"; break;
                            case 7: m_opcodeName = "muls"; break;
                            case 8: m_opcodeName = "movets"; break;
                            case 9: m_opcodeName = "and"; break;
                            case 10: m_opcodeName = "or"; break;
                            case 11: m_opcodeName = "xor"; break;
                            case 12: m_opcodeName = "bic"; break;
                            // Selectors 13 and 14 have no table row and print as "illegal".
                            case 13: m_opcodeName = "illegal"; break;
                            case 14: m_opcodeName = "illegal"; break;
                            // Selector 15 is named dexti here but keeps the three-register form
                            // set below, so trace prints it with three registers.
                            case 15: m_opcodeName = "dexti"; break;
                        }

                        m_opcodeParamType = paramEncodeType_t.dc_db_da;
                        m_reg3 = extr(data_in, 8, 6);
                        m_reg2 = extr(data_in, 5, 3);
                        m_reg1 = extr(data_in, 2, 0);
                        m_immValue = 0;

                    }
                    else
                    {
                        // The bases are $A000 plus the selector times $200. edrqldi at $B000 is
                        // selector 8.
                        switch (extr(data_in, 12, 9))
                        {
                            case 0: m_opcodeName = "addqi"; break;
                            case 1: m_opcodeName = "subqi"; break;
                            case 2: m_opcodeName = "lsrqi"; break;
                            case 3: m_opcodeName = "asrqi"; break;
                            case 4: m_opcodeName = "mulqi"; break;
                            case 5: m_opcodeName = "addtqi"; break;
                            case 6: m_opcodeName = "subtqi"; break;
                            case 7: m_opcodeName = "illegal"; break;
                            case 8: m_opcodeName = "edrqldi"; break;
                            case 9: m_opcodeName = "illegal"; break;
                            case 10: m_opcodeName = "illegal"; break;
                            case 11: m_opcodeName = "illegal"; break;
                            case 12: m_opcodeName = "illegal"; break;
                            case 13: m_opcodeName = "illegal"; break;
                            case 14: m_opcodeName = "illegal"; break;
                            case 15: m_opcodeName = "illegal"; break;
                        }

                        m_opcodeParamType = paramEncodeType_t.dc_db_imm3;
                        m_reg3 = extr(data_in, 8, 6);
                        m_reg2 = extr(data_in, 5, 3);
                        m_reg1 = 0;
                        m_immValue = extr(data_in,2,0);
                    }
                }
                else
                {
                    // Bits 15..14 = 11 with bits 13..12 = 11 form the extended group. All other
                    // values of bits 13..12 are the br, brts and brtc branches with a 12-bit
                    // offset.
                    if (extr(data_in, 13, 12) == 3)
                    {
                        // Bit 11 clear covers $F000..$F7FF, which holds the two-register group and
                        // the imm6 group.
                        if (extr(data_in, 11) == 0)
                        {
                            // The selector is bits 10..6, so the table bases step by $100 in bits
                            // 10..8 and by $40 in bits 7..6. For example, $F540 gives (5 << 2) | 1
                            // = 21, which is rqld.
                            switch (extr(data_in, 10, 6))
                            {
                                case 0: m_opcodeName = "cmpeq"; break;
                                case 4: m_opcodeName = "cmplo"; break;
                                case 8: m_opcodeName = "cmplos"; break;
                                case 12: m_opcodeName = "espage"; break;
                                case 16: m_opcodeName = "swp"; break;
                                case 20: m_opcodeName = "swptc"; break;
                                case 24: m_opcodeName = "st"; break;
                                case 28: m_opcodeName = "stinc"; break;
                                case 1: m_opcodeName = "bffo"; break;
                                case 5: m_opcodeName = "bset"; break;
                                case 9: m_opcodeName = "bclr"; break;
                                case 13: m_opcodeName = "cmple"; break;
                                case 17: m_opcodeName = "cmples"; break;
                                case 21: m_opcodeName = "rqld"; break;
                                case 25: m_opcodeName = "extb"; break;
                                case 29: m_opcodeName = "stwo"; break;
                                case 2: m_opcodeName = "andts"; break;
                                case 6: m_opcodeName = "orts"; break;
                                case 10: m_opcodeName = "xorts"; break;
                                case 14: m_opcodeName = "bicts"; break;
                                case 18: m_opcodeName = "lsrts"; break;
                                case 22: m_opcodeName = "asrts"; break;
                                case 26: m_opcodeName = "mults"; break;
                                case 30: m_opcodeName = "mulsts"; break;
                                case 3: m_opcodeName = "erqldi"; break;
                                case 7: m_opcodeName = "ssto"; break;
                                case 11: m_opcodeName = "udivinit"; break;
                            }

                            // When both low bits of the 5-bit selector are set, the word is an
                            // imm6 form whose immediate is bits 5..0. The other values are
                            // two-register db_da forms.
                            if ((data_in >> 6 & 3) == 0x3 )
                            {
                                m_opcodeParamType = paramEncodeType_t.imm6;
                                m_reg3 = 0;
                                m_reg2 = 0;
                                m_reg1 = 0;
                                m_immValue = extr(data_in, 5, 0);
                            }
                            else
                            {
                                // For example, $F00A decodes as cmpeq with register fields 1 and
                                // 2.
                                m_opcodeParamType = paramEncodeType_t.db_da;
                                m_reg3 = extr(data_in, 5, 3);
                                m_reg2 = extr(data_in, 2, 0);
                                m_reg1 = 0;
                                m_immValue = 0;
                            }
                        }
                        else
                        {
                            // Bits 10..4 all set means an operand-less instruction, picked by bits
                            // 3..0.
                            if (extr(data_in, 10, 4) == 127)
                            {
                                // Bits 10..4 all set, with bit 11 set, means the words
                                // $FFF0..$FFFF, one mnemonic each. This test must come before the
                                // single-register test below, because these words also have bits
                                // 10..8 all set.
                                switch (extr(data_in, 3, 0))
                                {
                                    case 0: m_opcodeName = "rqpop"; break;
                                    case 1: m_opcodeName = "cli"; break;
                                    case 2: m_opcodeName = "sei"; break;
                                    case 3: m_opcodeName = "rti"; break;
                                    case 4: m_opcodeName = "tnt"; break;
                                    case 5: m_opcodeName = "vtt"; break;
                                    case 6: m_opcodeName = "exl2derqld"; break;
                                    case 7: m_opcodeName = "epushsadrl"; break;
                                    case 8: m_opcodeName = "epushsadrh"; break;
                                    case 9: m_opcodeName = "epopsadrl"; break;
                                    case 10: m_opcodeName = "epopsadrh"; break;
                                    case 11: m_opcodeName = "udivstep"; break;
                                    case 12: m_opcodeName = "exl2den"; break;
                                    case 13: m_opcodeName = "exl2denerqld"; break;
                                    case 14: m_opcodeName = "dump"; break;
                                    case 15: m_opcodeName = "nop"; break;
                                }

                                m_opcodeParamType = paramEncodeType_t.empty;
                                m_reg3 = 0;
                                m_reg2 = 0;
                                m_reg1 = 0;
                                m_immValue = 0;
                            }
                            else
                            {
                                // When bits 10..8 are all set, the single-register forms select
                                // the operation with bits 7..3 and the register with bits 2..0.
                                // The register is copied into all three fields.
                                if (extr(data_in, 10, 8) == 0x7)
                                {
                                    // The selector comes from bits 7..3 of $FF00..$FFEF. Even
                                    // values are the rows spaced by $10 (eld at $FF00, push at
                                    // $FF10), and odd values are the rows at an $08 offset (setsp
                                    // at $FF08, erqldb at $FF18).
                                    switch (extr(data_in, 7, 3))
                                    {
                                        case 0: m_opcodeName = "eld"; break;
                                        case 2: m_opcodeName = "push"; break;
                                        case 4: m_opcodeName = "gmulhi"; break;
                                        case 6: m_opcodeName = "ld_pop"; break;
                                        case 8: m_opcodeName = "poparqp"; break;
                                        case 10: m_opcodeName = "neg"; break;
                                        case 12: m_opcodeName = "udivgq"; break;
                                        case 14: m_opcodeName = "udivgr"; break;
                                        case 16: m_opcodeName = "udivgqh"; break;
                                        case 18: m_opcodeName = "udivgrh"; break;
                                        case 20: m_opcodeName = "udivsdd"; break;
                                        case 22: m_opcodeName = "udivsdv"; break;
                                        case 24: m_opcodeName = "udivsddh"; break;
                                        case 26: m_opcodeName = "udivsdvh"; break;
                                        case 28: m_opcodeName = "erqld"; break;
                                        case 1: m_opcodeName = "setsp"; break;
                                        case 3: m_opcodeName = "erqldb"; break;
                                        case 5: m_opcodeName = "jmpts"; break;
                                        case 7: m_opcodeName = "jmptc"; break;
                                        case 9: m_opcodeName = "negts"; break;
                                        // Unlisted selectors, such as 11 in $FF58, print as
                                        // "illegal".
                                        default: m_opcodeName = "illegal"; break;
                                    }

                                    m_opcodeParamType = paramEncodeType_t.da;
                                    m_reg3 = extr(data_in, 2, 0);
                                    m_reg2 = extr(data_in, 2, 0);
                                    m_reg1 = extr(data_in, 2, 0);
                                    m_immValue = 0;
                                }
                                else
                                {
                                    // For example, $FD00 has bits 10..8 equal to 5, which is
                                    // getssr. est at $FB00 is 3 and estts at $FC00 is 4.
                                    switch (extr(data_in, 10, 8))
                                    {
                                        case 0: m_opcodeName = "illegal"; break;
                                        case 1: m_opcodeName = "illegal"; break;
                                        case 2: m_opcodeName = "illegal"; break;
                                        case 3: m_opcodeName = "est"; break;
                                        case 4: m_opcodeName = "estts"; break;
                                        case 5: m_opcodeName = "getssr"; break;
                                        case 6: m_opcodeName = "setssr"; break;
                                        case 7: m_opcodeName = "illegal"; break;
                                    }

                                    // The register sits in bits 5..3, where generate writes it for
                                    // db_imm3, and is copied into m_reg2 as well. For example,
                                    // $FD15 decodes as getssr r2 with immediate 5.
                                    m_opcodeParamType = paramEncodeType_t.db_imm3;
                                    m_reg3 = extr(data_in, 5, 3);
                                    m_reg2 = extr(data_in, 5, 3);
                                    m_reg1 = 0;
                                    m_immValue = extr(data_in, 2, 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Bits 13..12 equal to 0, 1 or 2 give the table bases $C000, $D000 and
                        // $E000.
                        switch (extr(data_in, 13, 12))
                        {
                            case 0: m_opcodeName = "br"; break;
                            case 1: m_opcodeName = "brts"; break;
                            case 2: m_opcodeName = "brtc"; break;
                        }

                        m_opcodeParamType = paramEncodeType_t.imm12;
                        m_reg3 = 0;
                        m_reg2 = 0;
                        m_reg1 = 0;
                        // The 12-bit offset is stored unsigned, without sign extension, so trace
                        // prints $FFE for an offset of -2.
                        m_immValue = extr(data_in, 11, 0);
                    }
                }
            }

            m_labelName = "";
        }

        public String opcodeName
        {
            get { return m_opcodeName; }
        }

        /// <summary>
        /// Starts from the base opcode bits and ORs in each field masked to its width. Values that
        /// are too wide are truncated here, not rejected, so range checking must already have been
        /// done in checkResolveImm.
        /// </summary>
        public UInt16 generate()
        {
            UInt16 outval = m_opcodeData;

            // The encoding form chosen by parse_check or decode decides which fields are merged
            // into the base word.
            switch (m_opcodeParamType)
            {
                case paramEncodeType_t.dc_imm8:
                    // The register goes in bits 10..8 and the immediate in bits 7..0. For example,
                    // movei r2,$41 gives $0000 | $0200 | $41 = $0241.
                    outval |= (UInt16)((m_reg3 & 0x7) << 8);
                    outval |= (UInt16)(m_immValue & 0xff);
                    break;

                case paramEncodeType_t.dc_db_da:
                    // Three-register forms place the fields at bits 8..6, 5..3 and 2..0. For
                    // example, add r1,r2,r3 gives $8000 | $40 | $10 | $03 = $8053.
                    outval |= (UInt16)((m_reg3 & 0x7) << 6);
                    outval |= (UInt16)((m_reg2 & 0x7) << 3);
                    outval |= (UInt16)(m_reg1 & 0x7);
                    break;

                case paramEncodeType_t.dc_db_imm3:
                    // For example, addqi r1,r2,5 gives $A000 | $40 | $10 | $5 = $A055.
                    outval |= (UInt16)((m_reg3 & 0x7) << 6);
                    outval |= (UInt16)((m_reg2 & 0x7) << 3);
                    outval |= (UInt16)(m_immValue & 0x7);
                    break;

                case paramEncodeType_t.db_da:
                    // For example, cmpeq r1,r2 gives $F000 | $08 | $02 = $F00A, which decode turns
                    // back into the same text.
                    outval |= (UInt16)((m_reg3 & 0x7) << 3);
                    outval |= (UInt16)(m_reg2 & 0x7);
                    break;

                case paramEncodeType_t.db_imm3:
                    // For example, getssr r2,5 gives $FD00 | $10 | $5 = $FD15.
                    outval |= (UInt16)((m_reg3 & 0x7) << 3);
                    outval |= (UInt16)(m_immValue & 0x7);
                    break;

                case paramEncodeType_t.da:
                    // For example, push r3 gives $FF10 | $3 = $FF13.
                    outval |= (UInt16)(m_reg3 & 0x7);
                    break;

                case paramEncodeType_t.imm6:
                    // A signed value is stored in two's complement, so -1 becomes $3F.
                    outval |= (UInt16)(m_immValue & 0x3f);
                    break;

                case paramEncodeType_t.imm11:
                    outval |= (UInt16)(m_immValue & 0x7ff);
                    break;

                case paramEncodeType_t.imm12:
                    // The branch offset from checkResolveImm is stored in two's complement, so -2
                    // becomes $FFE.
                    outval |= (UInt16)(m_immValue & 0xfff);
                    break;

                case paramEncodeType_t.imm16:
                case paramEncodeType_t.imm16uc:
                    // For word and worduc the base word is 0, so the result is the immediate
                    // itself.
                    outval |= (UInt16)(m_immValue & 0xffff);
                    break;

                // Operand-less forms return the base word as it is.
                default:
                    break;
            }

            return outval;
        }

        /// <summary>
        /// The long format prefixes pc, the encoded word and the label. The short format prints
        /// only the mnemonic and operands. Label-only lines produce an empty string in short
        /// format.
        /// </summary>
        public String trace(Boolean longFormat = true)
        {
            String line = "";

            // A label-only line has no mnemonic or operands to print.
            if(onlyLabel())
            {
                if(longFormat)
                {
                    // The encoded word shown here comes from generate, using whatever fields the
                    // instance holds.
                    line += String.Format("{0:X4} {1:X4} [{2}]", m_pc, generate(), m_labelName.PadRight(10));
                }
            }
            else
            {
                if (longFormat)
                {
                    // pc and the word print as four hex digits, and the label and mnemonic are
                    // padded to ten columns, so operands line up across lines.
                    line += String.Format("{0:X4} {1:X4} [{2}] {3}", m_pc, generate(), m_labelName.PadRight(10), m_opcodeName.PadRight(10));
                }
                else
                {
                    // The short form leaves out pc, the word and the label.
                    line += String.Format("{0}", m_opcodeName.PadRight(10));
                }

                switch (m_opcodeParamType)
                {
                    case paramEncodeType_t.dc_imm8:
                        // For example, movei r2,$41 prints as "r2,$41 ".
                        line += String.Format("r{0},${1:X2} ", m_reg3, (UInt32)(m_immValue & 0xff));
                        break;

                    case paramEncodeType_t.dc_db_da:
                        // The operands are printed in the order reg3, reg1, reg2.
                        line += String.Format("r{0},r{1},r{2} ", m_reg3, m_reg1, m_reg2);
                        break;

                    case paramEncodeType_t.dc_db_imm3:
                        // For example, addqi r1,r2,5 prints as "r1,r2,$5 ".
                        line += String.Format("r{0},r{1},${2:X1} ", m_reg3, m_reg2, m_immValue & 0x7);
                        break;

                    case paramEncodeType_t.db_da:
                        line += String.Format("r{0},r{1} ", m_reg3, m_reg2);
                        break;

                    case paramEncodeType_t.db_imm3:
                        line += String.Format("r{0},${1:X1} ", m_reg3,  (UInt32)(m_immValue & 0x7));
                        break;

                    case paramEncodeType_t.da:
                        line += String.Format("r{0} ", m_reg3);
                        break;

                    case paramEncodeType_t.imm6:
                        // The imm6 value prints as its low six bits, so -1 appears as $3F.
                        line += String.Format("${0:X2} ", (UInt32)(m_immValue & 0x3f));
                        break;

                    case paramEncodeType_t.imm11:
                        line += String.Format("${0:X3} ", (UInt32)(m_immValue & 0x7ff));
                        break;

                    case paramEncodeType_t.imm12:
                        // A branch offset prints unsigned, so -2 appears as $FFE.
                        line += String.Format("${0:X3} ", (UInt32)(m_immValue & 0xfff));
                        break;

                    case paramEncodeType_t.imm16:
                    case paramEncodeType_t.imm16uc:
                        line += String.Format("${0:X4} ", (UInt32)(m_immValue & 0xffff));
                        break;          
                }

                // The stored comment still has its leading semicolon, so it follows the operands
                // as an assembler comment.
                line += m_comment;
            }

            return line;
        }

        /// <summary>
        /// Must be set before setupLabel or checkResolveImm, because both use the label table
        /// through it.
        /// </summary>
        public Labels labelDictonary {
            get {return m_labels;}
            set {m_labels = value;}
        }

        /// <summary>
        /// The source line kept by parse_check, for both text lines and binary lines.
        /// </summary>
        public Line line {
            get {return m_line;}
        }

        /// <summary>
        /// Word address of this instruction. setupLabel stores it for the label, trace prints it
        /// and checkResolveImm subtracts it for branch offsets, so it has to be set before those
        /// calls.
        /// </summary>
        public UInt32 pc
        {
            get { return m_pc; }
            set { m_pc = value;}
        }

        public Boolean isBinary
        {
            // True only after parse_check has taken a binary line, since the constructor sets
            // m_binary to null.
            get { return(m_binary!=null); }
        }

        public UInt32 lengthBinary
        {
            get
            {
                // The word count of the binary data, or 0 for any other line.
                int value = 0;
                if(isBinary)
                {
                    value = m_binary.Length;
                }

                return((UInt32)value);
            }
        }

        public UInt16[] dataBinary
        {
             // Returns the stored array itself, so changes made through it reach this instance. It
             // is null when the line is not binary.
             get { return(m_binary); }
        }

        // parse_check

        public Boolean parse_check(Line currentLine)
        {
            // check if the line tread as a binary line
            if(currentLine.binary)
            {
                // The words are taken from the line as they are. Clearing the name and label makes
                // onlyLabel false, and with m_binary set isEmpty is false too, so noData treats
                // the line as holding data.
                m_binary = currentLine.bData;
                m_immText = "";
                m_line = currentLine;
                m_labelName = "";
                m_comment = "generated by binary (length = " + currentLine.bData.Length + " words)";
                m_opcodeName = "";
            }
            else
            // no binary
            {
                Match parsedString = null;
                patternType_t currentMatchingRegEx = patternType_t.pt_empty;
                Boolean currentMatchingRegExSet = false;

                // compare current line with all regex
                foreach (parsePattern<patternType_t> currentParse in m_parsePatterns)
                {
                    // Patterns run in list order and the first success stops the loop, so the
                    // variables keep the type of that match.
                    parsedString = currentParse.regex.Match(currentLine.value);
                    currentMatchingRegEx = currentParse.patternType;
                    if (parsedString.Success)
                    {
                        currentMatchingRegExSet = true;
                        break;
                    }
                }

                // No pattern matched, for example "a" alone, or "movei r1,5" starting in the first
                // column.
                if(currentMatchingRegExSet==false)
                {
                    throw new Exception("Syntax error");
                }

                // Groups that the matched pattern lacks read as empty, and the register and
                // immediate steps below test for that.
                String labelName = parsedString.Groups["label"].Value;
                String comment = parsedString.Groups["comment"].Value;
                String opcodeName = parsedString.Groups["opcode"].Value;
                String immText = parsedString.Groups["imm"].Value;
                String reg3Text = parsedString.Groups["reg3"].Value;
                String reg2Text = parsedString.Groups["reg2"].Value;
                String reg1Text = parsedString.Groups["reg1"].Value;

                // Label-only and blank lines skip the lookup below, so they keep whatever flags,
                // form and base word the instance held before.
                opcodeDefinition currentOpcode;

                // only mnemonical check
                if (currentMatchingRegEx != patternType_t.pt_empty)
                {
                    // find and check opcode
                    currentOpcode = findOpcode(opcodeName, currentMatchingRegEx);

                    // Null means either an unknown mnemonic or a known one with the wrong operand
                    // shape. For example, "add r1,r2" fails, since add takes three registers.
                    if (currentOpcode == null)
                    {
                        throw new Exception("Illegal opcode or parameter");
                    }
                    
                    // Copying the flags into the instance lets checkHazard read them straight from
                    // neighbouring list entries.
                    m_writeBack = currentOpcode.writeBack; 
                    m_tout = currentOpcode.tout;
                    m_opcodeData = currentOpcode.opcodeData;
                    m_opcodeParamType = currentOpcode.paramEncodeType;
                    m_requestData = currentOpcode.requestData;
                    m_irqInjectable = currentOpcode.irqInjectable;
                    m_canStall = currentOpcode.canStall;
                    m_accessIMem = currentOpcode.accessIMem;

                }

                // Store opcode line
                m_line = currentLine;
                // These are stored before the register checks, so a register error is thrown after
                // the name, label and comment are already set.
                m_labelName = labelName;
                m_comment = comment;
                m_opcodeName = opcodeName;

                // Reg check and conversion
                try
                {
                    if (reg3Text != "")
                    {
                        // The regex allows any count of digits, so the check below limits
                        // registers to r0..r7. A conversion overflow on a very long number is also
                        // reported as "Illegal parameter(s)".
                        reg3Text = reg3Text.TrimStart('r', 'R');
                        // For example, "r07" gives 7 and "R3" gives 3, while "r8" fails the range
                        // check below.
                        m_reg3 = Convert.ToUInt32(reg3Text);
                        if (m_reg3 >= 8)
                        {
                            throw new Exception("destination register lower than 0 or greater then 7");
                        }
                    }

                    if (reg2Text != "")
                    {
                        reg2Text = reg2Text.TrimStart('r', 'R');
                        m_reg2 = Convert.ToUInt32(reg2Text);
                        if (m_reg2 >= 8)
                        {
                            throw new Exception("source register lower than 0 or greater then 7");
                        }
                    }

                    if (reg1Text != "")
                    {
                        reg1Text = reg1Text.TrimStart('r', 'R');
                        m_reg1 = Convert.ToUInt32(reg1Text);
                        if (m_reg1 >= 8)
                        {
                            throw new Exception("source register lower than 0 or greater then 7");
                        }
                    }
                }
                catch (Exception)
                {
                    // Every inner error, including the register range errors with their own text,
                    // leaves here under this one message.
                    throw new Exception("Illegal parameter(s)");
                }

                // store immText
                m_immText = immText;
            }
            // The method returns true in every case. Failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Returns true when the operand shape written in the source fits an encoding type. Because
        /// both reg_imm encodings share one pattern, "op rX,imm" can resolve to dc_imm8 or to
        /// db_imm3.
        /// </summary>
        private static Boolean isParsePatterParamCompatible(patternType_t pat, paramEncodeType_t par)
        {
            switch (pat)
            {
                case patternType_t.pt_opcode:
                    // Only operand-less rows, such as nop or rti, fit a bare mnemonic.
                    if (par == paramEncodeType_t.empty) return true;
                    break;
                case patternType_t.pt_opcode_reg_imm:
                    if ((par == paramEncodeType_t.dc_imm8) || (par == paramEncodeType_t.db_imm3)) return true;
                    break;
                case patternType_t.pt_opcode_reg:
                    if ((par == paramEncodeType_t.da)) return true;
                    break;
                case patternType_t.pt_opcode_reg_reg:
                    if ((par == paramEncodeType_t.db_da)) return true;
                    break;
                case patternType_t.pt_opcode_reg_reg_reg:
                    if ((par == paramEncodeType_t.dc_db_da)) return true;
                    break;
                case patternType_t.pt_opcode_reg_reg_imm:
                    if ((par == paramEncodeType_t.dc_db_imm3)) return true;
                    break;
                case patternType_t.pt_opcode_imm:
                    // Any single-immediate form fits a bare immediate, whatever its width. The
                    // width is enforced later in checkResolveImm.
                    if ((par == paramEncodeType_t.imm11) || (par == paramEncodeType_t.imm12) || (par == paramEncodeType_t.imm16) || (par == paramEncodeType_t.imm16uc) || (par == paramEncodeType_t.imm6)) return true;
                    break;
            }

            return false;
        }

        // Helpers

        private static void initPatterns()
        {
            // The patterns are static and built once. Their order matters, because parse_check
            // takes the first match.
            if (m_parsePatterns == null)
            {
                m_parsePatterns = new List<parsePattern<patternType_t>>();
                // The empty pattern comes first, so a lone word in the first column is taken as a
                // label, even one that spells a mnemonic such as nop.
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_empty, RegexOptions.Compiled), patternType_t.pt_empty));
                // A mnemonic alone is tried before any operand form.
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_opcode, RegexOptions.Compiled), patternType_t.pt_opcode));
                // The register form comes before the bare-immediate form, so an operand spelled
                // like a register, such as a label named r1, is always read as a register.
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_opcode_reg, RegexOptions.Compiled), patternType_t.pt_opcode_reg));
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_opcode_reg_reg, RegexOptions.Compiled), patternType_t.pt_opcode_reg_reg));
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_opcode_reg_reg_reg, RegexOptions.Compiled), patternType_t.pt_opcode_reg_reg_reg));
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_opcode_reg_reg_imm, RegexOptions.Compiled), patternType_t.pt_opcode_reg_reg_imm));
                // The reg/imm pattern must come after the reg/reg/imm one. Otherwise "op r1,r2,5"
                // could not reach the reg/reg/imm form, since reg/imm allows no comma inside the
                // immediate.
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_opcode_reg_imm, RegexOptions.Compiled), patternType_t.pt_opcode_reg_imm));
                // The bare-immediate form is last and takes any single operand that is not
                // register-shaped.
                m_parsePatterns.Add(new parsePattern<patternType_t>(new Regex(m_pattern_opcode_imm, RegexOptions.Compiled), patternType_t.pt_opcode_imm));
            }
        }

        /// <summary>
        /// Flattens the table into one list in key order. As an instance method, it runs only after
        /// the constructor has built the table.
        /// </summary>
        public List<opcodeDefinition> getOpcodes()
        {
            List<opcodeDefinition> retulstList = new List<opcodeDefinition>();

            foreach(KeyValuePair<String,List<opcodeDefinition>> i in m_opcodes)
            {
                // Null lists are skipped. initOpcodes adds none.
                if(i.Value!=null)
                {
                    foreach(opcodeDefinition j in i.Value)
                    {
                        // The returned items are the shared definitions, not copies, so changing
                        // one through its setters changes it for every instance.
                        retulstList.Add(j);
                    }
                }                
            }
            return(retulstList);
        }

        /// <summary>
        /// The opcode table is built once and shared by all instances. The flags are passed by
        /// position in the order writeBack, tout, requestData, irqInjectable, canStall, accessIMem.
        /// Adding a name twice makes SortedDictionary.Add throw.
        /// </summary>
        private static void initOpcodes()
        {
            if (m_opcodes == null)
            {
                m_opcodes = new SortedDictionary<String, List<Opcode.opcodeDefinition>>();

                String opcodeName;
                List<opcodeDefinition> opcodeDefinitionList;

                // These rows have bit 15 clear, and each base is the selector times $800, matching
                // bits 14..11 in decode. movei sets only writeBack.
                opcodeName = "movei";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x0000, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "moveih";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x0800, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "addi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // addi sets writeBack and tout. The immediate compare rows and extri below set
                // only tout.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x1000, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "subi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x1800, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "lsri";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x2000, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "asri";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x2800, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "muli";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x3000, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmpeqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x3800, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmploi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x4000, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmplosi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x4800, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "gpci";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x5000, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "jmpi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // jmpi sets only irqInjectable, which makes checkHazard scan its four delay slots
                // at level 2 and above.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x5800, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "extri";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x6000, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "rqldi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // rqldi sets requestData, which the delay-slot scans look for.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x6800, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "getsp";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_imm8, 0x7000, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "dexti";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // dexti sets no flags and uses its own imm11 form at $7800.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm11, 0x7800));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                // Three-register rows: each base is $8000 plus the operation number times $200, as
                // decode reads bits 12..9.
                opcodeName = "add";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8000, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "sub";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8200, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "lsr";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8400, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "asr";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8600, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "mul";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8800, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "addt";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8a00, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "subt";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8c00, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "muls";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x8e00, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "movets";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x9000, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "and";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x9200, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "or";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x9400, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "xor";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x9600, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "bic";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_da, 0x9800, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                // Register-plus-imm3 rows: bit 13 set adds $2000 to the matching three-register
                // bases.
                opcodeName = "addqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xa000, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "subqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xa200, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "lsrqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xa400, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "asrqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xa600, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "mulqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xa800, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "addtqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xaa00, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "subtqi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xac00, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "edrqldi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // edrqldi sets only canStall, so it forms the second half of a stall hazard after
                // an accessIMem row.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.dc_db_imm3, 0xb000, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "br";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // The branches at $C000, $D000 and $E000 take a 12-bit pc-relative offset and set
                // irqInjectable.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm12, 0xc000, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "brts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm12, 0xd000, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "brtc";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm12, 0xe000, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmpeq";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // Two-register rows with bit 11 clear: bits 10..8 step by $100 and bits 7..6 by
                // $40, as decode's five-bit selector expects.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf000, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmplo";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf100, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmplos";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf200, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                // This entry encodes to $F300, which the decoder prints as "espage".
                opcodeName = "esadr";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf300));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "swp";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf400, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "swptc";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf500, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "st";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf600));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "stinc";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf700, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "bffo";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // bffo at $F040 is the first row with bits 7..6 equal to 01.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf040, true, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "bset";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf140, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "bclr";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf240, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmple";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf340, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cmples";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf440, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "rqld";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf540, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "extb";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf640, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "stwo";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf740));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "andts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // andts at $F080 starts the rows with bits 7..6 equal to 10.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf080, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "orts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf180, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "xorts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf280, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "bicts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf380, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "lsrts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf480, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "asrts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf580, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "mults";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf680, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "mulsts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_da, 0xf780, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "erqldi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // The imm6 rows have bits 7..6 equal to 11, which decode uses to pick the imm6
                // form. erqldi also sets canStall.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm6, 0xf0c0, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "ssto";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm6, 0xf1c0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivinit";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm6, 0xf2c0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "est";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // est and estts, at $FB00 and $FC00, take one register and a 3-bit immediate, and
                // both set canStall.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_imm3, 0xfb00, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "estts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_imm3, 0xfc00, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "getssr";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_imm3, 0xfd00, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "setssr";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.db_imm3, 0xfe00));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "eld";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // eld sets writeBack and canStall, so it can trigger both the register hazard and
                // the stall hazard.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff00, true, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "push";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // push sets only accessIMem, the first half of a stall hazard.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff10, false, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "gmulhi";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff20, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                // "ld" and "pop" share encoding $FF30. The disassembler prints it as "ld_pop", a
                // name that has no entry in this table.
                opcodeName = "ld";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff30, true, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "pop";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff30, true, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "poparqp";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // poparqp writes a register and sets accessIMem, like ld and pop.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff40, true, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "neg";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff50, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivgq";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff60, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivgr";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff70, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivgqh";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff80, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivgrh";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff90, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivsdd";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xffa0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivsdv";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xffb0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivsddh";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xffc0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivsdvh";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xffd0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "erqld";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xffe0, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "setsp";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // setsp and the four rows after it use an $08 offset, which decode reads as odd
                // selectors in bits 7..3.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff08));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "erqldb";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff18, false, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "jmpts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // jmpts and jmptc take a register and set irqInjectable, so their delay slots are
                // scanned like those of the immediate branches.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff28, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "jmptc";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff38, false, false, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "negts";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.da, 0xff48, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "rqpop";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // Operand-less rows occupy $FFF0 to $FFFF, one for each value of bits 3..0.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "cli";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff1));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "sei";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff2));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "rti";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // rti sets no flags. checkHazard reports it in a delay slot by name instead.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff3));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "tnt";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // tnt and vtt set tout, so at level 3 they are reported when found in a delay
                // slot.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff4, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "vtt";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff5, false, true));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "exl2derqld";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff6));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "epushsadrl";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff7));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "epushsadrh";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff8));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "epopsadrl";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfff9));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "epopsadrh";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfffa));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "udivstep";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfffb));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "exl2den";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfffc));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "exl2denerqld";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfffd));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "dump";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xfffe));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "nop";
                opcodeDefinitionList = new List<opcodeDefinition>();
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.empty, 0xffff));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                opcodeName = "word";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // word has base 0 and the imm16 form, so generate returns the range-checked value
                // itself.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm16, 0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);

                
                opcodeName = "worduc";
                opcodeDefinitionList = new List<opcodeDefinition>();
                // worduc also has base 0, but its imm16uc form skips the range check.
                opcodeDefinitionList.Add(new opcodeDefinition(opcodeName, paramEncodeType_t.imm16uc, 0));
                m_opcodes.Add(opcodeName, opcodeDefinitionList);
            }
        }

        /// <summary>
        /// Returns the first definition under the name whose encoding fits the parsed operand
        /// shape, or null. Names are case-sensitive keys.
        /// </summary>
        private static opcodeDefinition findOpcode(String name, patternType_t type)
        {
            // Returns null when the table is not yet built or the name is unknown.
            if (m_opcodes != null && m_opcodes.ContainsKey(name))
            {
                List<opcodeDefinition> IList = m_opcodes[name];
                // The first row in list order whose form fits the shape wins.
                foreach (opcodeDefinition item in IList)
                {
                    if (isParsePatterParamCompatible(type, item.paramEncodeType))
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A line is empty when it has no opcode, no label and no binary data; it emits nothing.
        /// </summary>
        public Boolean isEmpty()
        {
            // A binary line is never empty, because m_binary is set even though its name and label
            // are cleared.
            return ((m_opcodeName == "") && (m_labelName == "") && (m_binary == null));
        }

        public Boolean onlyLabel()
        {
            // Binary lines have an empty label, so they never count as label-only.
            return ((m_opcodeName == "") && (m_labelName != ""));
        }

        public Boolean noData()
        {
            // True for lines that emit no instruction word.
            return isEmpty() || onlyLabel();
        }

        /// <summary>
        /// Records the label at the current pc, so pc must be assigned first. A duplicate label
        /// throws instead of returning false.
        /// </summary>
        public Boolean setupLabel()
        {
            // ok is never changed, so the method returns true whenever it does not throw.
            Boolean ok = true;

            if (m_labelName != "")
            {
                // A false result from insert is reported as a duplicate name.
                if (!m_labels.insert(m_labelName, pc))
                {
                    throw new Exception("Label '" + m_labelName + "' already exists");
                }
            }

            return (ok);
        }

        /// <summary>
        /// Resolves the immediate text into m_immValue and checks it against the width of the
        /// encoding. It must run after every label has been inserted, because forward references
        /// are looked up here. If the immediate text is empty, nothing changes.
        /// </summary>
        public Boolean checkResolveImm()
        {
            // imm value

            if (m_immText != "")
            {
                // The text counts as a label only if it starts with a letter after the shift
                // prefixes and has at least two characters. All other text goes through integer
                // conversion instead.
                Match regexMatch = m_immRegex.Match(m_immText);
                // Set when the text names a label, and passed on to the range checks below.
                Boolean isLabel = false;

                if (regexMatch.Success)
                {
                    // Letter-only text such as "ff" is label-shaped, so it is looked up as a label
                    // rather than read as a number.
                    isLabel = true;
                    int shiftvalue = 0;

                    // determine leading shift prefix and strip it off
                    while ((m_immText[0] == '3') && (m_immText[1] == '>'))
                    {
                        // For example, "3>label" becomes "label" with a shift of 3. The regex
                        // ensures the remaining text has at least two characters, so index 1 lies
                        // within the string.
                        m_immText = m_immText.Remove(0, 2);
                        shiftvalue += 3;
                    }

                    // The regex admits only one kind of digit prefix per label, so text such as
                    // "3>6>ab" never reaches these loops and goes to integer conversion instead.
                    while ((m_immText[0] == '6') && (m_immText[1] == '>'))
                    {
                        m_immText = m_immText.Remove(0, 2);
                        shiftvalue += 6;
                    }

                    // determine leading shift prefix and strip it off
                    while (m_immText[0] == '>')
                    {
                        // Each plain ">" adds 8, so ">>label" shifts right by 16.
                        m_immText = m_immText.Remove(0, 1);
                        shiftvalue += 8;
                    }

                    UInt32 valueResolved;
                    label_TypeEnum typeEnum;

                    // resolve label
                    if (! m_labels.search(m_immText, out valueResolved, out typeEnum))
                    {
                        // A label name the table does not know ends assembly of this line with
                        // this error.
                        throw new Exception("Cant resolve Label \"" + m_immText + "\" ");
                    }

                    // Each "3>" prefix shifts right by 3, each "6>" by 6 and each ">" by 8, and
                    // the shifts add up. For example, ">label" with label $1234 gives $12, and
                    // "3>>label" shifts right by 11.
                    m_immValue = (int)valueResolved >> shiftvalue;
                    // m_immText now holds the bare label name, so the log shows it without
                    // prefixes.
                    m_iprint.dprint("Resolve Label '" + m_immText + "' to " + String.Format("${0:X4}", m_immValue) + "\n");
                }
                else
                {
                    // convert normal immediate
                    try
                    {
                        // Any exception from the conversion is turned into "Illegal immediate
                        // value".
                        m_immValue = Tools.extractInteger(m_immText);
                    }
                    catch (Exception)
                    {
                        throw new Exception("Illegal immediate value");
                    }
                }

                // check value range
                if(m_opcodeParamType == paramEncodeType_t.dc_db_imm3 ||
                    m_opcodeParamType == paramEncodeType_t.db_imm3)
                {
                    // m_immValue is passed by value, so these checks cannot change it. generate
                    // later masks it to the field width.
                    Immediate.translate(m_immValue, 3, false, isLabel, false);
                }
                else if (m_opcodeParamType == paramEncodeType_t.dc_imm8)
                {
                    Immediate.translate(m_immValue, 8, false, isLabel, false);
                }
                else if (m_opcodeParamType == paramEncodeType_t.imm6)
                {
                    // imm6 is the only short field checked as signed here; the 3, 8 and 11 bit
                    // fields are checked as unsigned.
                    Immediate.translate(m_immValue, 6, true, isLabel, false);
                }
                else if (m_opcodeParamType == paramEncodeType_t.imm11)
                {
                    Immediate.translate(m_immValue, 11, false, isLabel, false);
                }
                else if (m_opcodeParamType == paramEncodeType_t.imm12)
                {
                    // The pc stored on this instance enters the offset, so pc must be set before
                    // this call.
                    if (isLabel)
                    {
                        // Branch targets are encoded relative to the instruction: label minus pc
                        // minus 4. For example, a label at $0010 with the branch at pc $0008 gives
                        // 16 - 8 - 4 = 4. The value is then range-checked as a signed 12-bit
                        // field.
                        m_immValue = m_immValue - (int)m_pc - 4; 
                    }
                    // The isLabel flag is passed as false because a label has already been turned
                    // into a relative offset above. The offset is then checked as a plain signed
                    // number.
                    Immediate.translate(m_immValue, 12, true, false, false);
                }
                else if (m_opcodeParamType == paramEncodeType_t.imm16)
                {
                    // For example, 70000 and -40000 are rejected, while -1 and 65535 both pass and
                    // then encode as $FFFF.
                    if (m_immValue < -32768 || m_immValue > 65535)
                    {
                        throw new Exception("Illegal immediate value unsigned (0..65535) / signed (-32768..32767)");
                    }

                    // Negative values are folded into 16 bits, so -1 is stored as $FFFF. Both the
                    // signed range and the unsigned range are accepted here.
                    m_immValue = m_immValue & 0xFFFF;
                }
                else if (m_opcodeParamType == paramEncodeType_t.imm16uc)
                {
                    // The "worduc" form has no range check; any value is silently truncated to its
                    // low 16 bits.
                    m_immValue = m_immValue & 0xFFFF;
                }
            }

            // Returns true in every case that does not throw.
            return true;
        }
    }
}
