/*
 * Turns parsed HCore instructions into 32-bit words and back. A static table maps each mnemonic to
 * an id, a write-back flag, a condition-code flag and an execution path, indexed both by name and
 * by id together with that flag. HOpcode takes one parsed instruction, translates it in its
 * constructor into opcode, condition, registers, immediate and a three-bit operand form, and then
 * goes through preresolve (address and labels), resolve (label immediates) and assemble (bit
 * packing) in that order, all opcodes sharing one Labels object. decode and trace go the other
 * way, splitting a word into the same fields and printing it as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using xcore_tools.Common;


namespace hcore_assembler_library.Opcode
{
    /// <summary>
    /// Address table shared by every opcode of a program; names are unique and lookups of unknown
    /// names throw.
    /// </summary>
    public class Labels
    {
        Dictionary<string, uint> m_labels = new Dictionary<string, uint>();

        public Labels()
        {

        }

        /// <summary>
        /// A duplicate name throws instead of overwriting, so the same label can't be defined at
        /// two addresses.
        /// </summary>
        public void addLabel(string name, uint value)
        {
            if (m_labels.ContainsKey(name))
                throw new Exception("Error label '" + name + "' already exists");

            m_labels.Add(name, value);
        }

        public uint getLabel(string name)
        {
            if (!m_labels.ContainsKey(name))
                throw new Exception("Error label '" + name + "' doenst exists");

            return m_labels[name];
        }
    }

    /// <summary>
    /// One mnemonic: id is the opcode field value, hasCC selects the conditional encoding,
    /// writeBack says whether the destination register C is written, and path gives the execution
    /// path.
    /// </summary>
    public class HOpcodeDescription
    {
        public HOpcodeDescription(
            string _name,
            uint _id,
            bool _writeBack = false,
            bool _hasCC = true,
            HOpcodeExecutionPath_e _path = HOpcodeExecutionPath_e.inOrder)
        {
            name = _name;
            id = _id;
            hasCC = _hasCC;
            path = _path;
            writeBack = _writeBack;
        }
        public string name { get; set; }
        public uint id { get; set; }
        public bool hasCC { get; set; }
        public HOpcodeExecutionPath_e path { get; set; }
        public bool writeBack { get; set; }
    }

    /// <summary>
    /// Lookup over the static opcode table; every instance reads the same static dictionaries,
    /// built once by the first constructor call.
    /// </summary>
    public class HOpcodeDescriptions
    {
        static bool m_init = false;
        static SortedDictionary<string, HOpcodeDescription> m_nameBased;
        /// <summary>
        /// Keyed first by id and then by hasCC, because the conditional and unconditional groups
        /// reuse the same ids (0x00 is move with a condition code and ld without).
        /// </summary>
        static SortedDictionary<uint, SortedDictionary<bool, HOpcodeDescription>> m_idBased;

        public HOpcodeDescriptions()
        {
            if (!m_init)
                init();
        }

        /// <summary>
        /// Returns null for names not in the table, such as the word and org commands.
        /// </summary>
        public HOpcodeDescription getOpcode(string name)
        {
            if (m_nameBased.ContainsKey(name))
                return m_nameBased[name];

            return null;
        }

        /// <summary>
        /// Returns null when no entry has that id with that condition-code flag.
        /// </summary>
        public HOpcodeDescription getOpcode(uint id, bool isCC)
        {
            if (m_idBased.ContainsKey(id) && m_idBased[id].ContainsKey(isCC))
                return m_idBased[id][isCC];

            return null;
        }

        void init()
        {
            m_init = true;

            // Conditional ids stay below 0x30, so their top two bits in the word are never both
            // set; that keeps them apart from the unconditional form, which sets bits 31..30 to 3.
            HOpcodeDescription[] opcodes = 
            {
                // instructions
                new HOpcodeDescription("move"    , 0x00, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("moveh"   , 0x01, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("add"     , 0x02, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("sub"     , 0x03, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("cmplo"   , 0x04, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("cmplos"  , 0x05, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("cmple"   , 0x06, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("cmples"  , 0x07, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("cmpeq"   , 0x08, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("jmp"     , 0x09, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("br"      , 0x0a, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("gpc"     , 0x0b, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("and"     , 0x0c, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("or"      , 0x0d, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("xor"     , 0x0e, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("bic"     , 0x0f, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("mul"     , 0x10, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("mul_fead", 0x10, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("mulh"    , 0x11, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("mulh_fead", 0x11, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("lsr"     , 0x12, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("lsl"     , 0x13, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("asr"     , 0x14, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("st"      , 0x15, false , true , HOpcodeExecutionPath_e.memoryOutOfOrder),
                new HOpcodeDescription("stw"     , 0x16, false , true , HOpcodeExecutionPath_e.memoryOutOfOrder),
                new HOpcodeDescription("uexec"   , 0x17, false , true , HOpcodeExecutionPath_e.uctrlOutOfOrder),
                new HOpcodeDescription("rsub"    , 0x18, true  , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("stc"     , 0x19, false , true , HOpcodeExecutionPath_e.memoryOutOfOrder),
                new HOpcodeDescription("roe"     , 0x1a, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("idle"    , 0x2d, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("dump"    , 0x2e, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("fead"    , 0x2f, false , true , HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("nop"     , 0x2f, false , true , HOpcodeExecutionPath_e.inOrder),

                // instructions without cc
                new HOpcodeDescription("ld"      , 0x00, true  , false, HOpcodeExecutionPath_e.memoryOutOfOrder),
                new HOpcodeDescription("ldw"     , 0x01, true  , false, HOpcodeExecutionPath_e.memoryOutOfOrder),
                new HOpcodeDescription("ldws"    , 0x02, true  , false, HOpcodeExecutionPath_e.memoryOutOfOrder),
                new HOpcodeDescription("gssr"    , 0x03, true  , false, HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("sssr"    , 0x04, false , false, HOpcodeExecutionPath_e.inOrder),
                new HOpcodeDescription("uexecs"  , 0x05, true  , false, HOpcodeExecutionPath_e.uctrlOutOfOrder),
                new HOpcodeDescription("ldc"     , 0x06, true  , false, HOpcodeExecutionPath_e.memoryOutOfOrder),
            };

            // id based dictionary and name based dictionary
            m_nameBased = new SortedDictionary<string, HOpcodeDescription>();
            m_idBased = new SortedDictionary<uint, SortedDictionary<bool, HOpcodeDescription>>();
            foreach (var op in opcodes)
            {
                m_nameBased[op.name] = op;
                if (!m_idBased.ContainsKey(op.id))
                    m_idBased[op.id] = new SortedDictionary<bool, HOpcodeDescription>();

                // When two names share an id and a CC flag (mul/mul_fead, nop/fead), the
                // later entry wins, so trace() prints the last name listed for that id.
                m_idBased[op.id][op.hasCC] = op;
            }
        }
    }

    /// <summary>
    /// One instruction or assembler command (word, org) at one address, kept as separate fields and
    /// packed into a single 32-bit word by assemble.
    /// </summary>
    public class HOpcode : bitExtraction
    {
        HOpcodeDescriptions m_hDesc = new HOpcodeDescriptions();
        // normal instructions are still in-order but memory (LD, ST ...) or UCtrl (UEXEC) are out-of-order
        bool m_withCondition = true;
        /// <summary>
        /// Used only by resolve: a PC-relative label offset subtracts 2 * 5 = 10 address units,
        /// which is five instructions at the two units each that preresolve advances per line.
        /// </summary>
        const uint delaySlotLength = 5;
        HOpcodeExecutionPath_e m_executionPath;
        /// <summary>
        /// Labels attached to this line; preresolve gives each non-empty one this line's address.
        /// </summary>
        public List<string> labelNames { get; set; }

        uint m_opcode;
        uint m_cc;

        /// <summary>
        /// Operand form in three bits: bit 0 set means C is not a register, bit 1 B is not a
        /// register, bit 2 A is not a register, and the freed fields hold the immediate; 0 uses
        /// three registers, 7 none.
        /// </summary>
        uint m_aibico;

        int m_rc;
        int m_rb;
        int m_ra;
        string m_immString = "";
        /// <summary>
        /// Numeric immediate, or the resolved label value once resolve has run; m_immString keeps
        /// the label name when the source gave a name.
        /// </summary>
        long m_imm;

        bool m_immIsPcRelative = false;
        bool m_immIsValue = true;

        bool m_isCommand = false;
        string m_commandName = "";
        /// <summary>
        /// Right shift applied to a label value in resolve; numeric immediates are not shifted.
        /// </summary>
        int m_immShr;

        uint m_pc;
        Labels m_labels;

        /// <summary>
        /// Set only for org lines, which move the address but emit no data word.
        /// </summary>
        bool m_skip = false;
        uint m_data;


        public HOpcodeInfo opcodeInfo { get; set; }

        public HOpcode()
        {
            labelNames = new List<string>();
        }

        public HOpcode(Labels labels, HOpcodeInfo iopcodeInfo)
        {
            labelNames = new List<string>();
            m_labels = labels;
            opcodeInfo = iopcodeInfo;
            init(iopcodeInfo);
        }

        public bool isCommand { get { return m_isCommand; } }

        /// <summary>
        /// Each flag is the inverse of one bit of m_aibico, for example form 2 uses C and A as
        /// registers but not B.
        /// </summary>
        public bool useCAsReg { get { return ((m_aibico & 0x01) == 0); } }
        public bool useBAsReg { get { return ((m_aibico & 0x02) == 0); } }
        public bool useAAsReg { get { return ((m_aibico & 0x04) == 0); } }

        public int RC { get { return m_rc; } }
        public int RB { get { return m_rb; } }
        public int RA { get { return m_ra; } }

        /// <summary>
        /// Whether the destination register is written, read from the table entry for this opcode
        /// id and condition-code flag; throws when that pair is not in the table.
        /// </summary>
        public bool isRCWE
        {
            get
            {
                // query this from the hcore opcode
                var tmpOpcode = m_hDesc.getOpcode(m_opcode, m_withCondition);
                if (tmpOpcode == null)
                    throw new Exception("HOpcode error, can't detect RCWE of given opcode");

                return tmpOpcode.writeBack;
            }
        }

        /// <summary>
        /// True only for entries that write back and do not run in order: ld, ldw, ldws, ldc and
        /// uexecs in the table below.
        /// </summary>
        public bool canLockReg
        {
            get
            {
                // query this from the hcore opcode
                var tmpOpcode = m_hDesc.getOpcode(m_opcode, m_withCondition);
                if (tmpOpcode == null)
                    throw new Exception("HOpcode error, can't detect canLockReg of given opcode");

                return (tmpOpcode.writeBack && tmpOpcode.path != HOpcodeExecutionPath_e.inOrder);
            }
        }

        #region data and pc handling
        /// <summary>
        /// hasData is false only for org lines, so callers can drop them from the output image.
        /// </summary>
        public uint getData(out bool hasData)
        {
            hasData = !m_skip;
            return m_data;
        }

        public bool hasData()
        {
            return !m_skip;
        }

        /// <summary>
        /// First pass: fixes this line's address and returns the next one. An ordinary line takes
        /// two units, so pc 0x10 returns 0x12. org returns its own operand as the next address, so
        /// org $100 returns 0x100, while labels on the org line still get the old pc. An org whose
        /// operand is a label name looks it up now, so that label must already be defined earlier
        /// in this pass or getLabel throws.
        /// </summary>
        public uint preresolve(uint pc)
        {
            uint deltaPc = pc + 2;
            if (m_isCommand && m_commandName == "org")
            {
                if (m_immString != "")
                    m_imm = m_labels.getLabel(m_immString);

                deltaPc = (uint)m_imm;
                m_skip = true;
            }

            m_pc = pc;

            // create all labels
            foreach (var label in labelNames)
            {
                if (label != "")
                    m_labels.addLabel(label, pc);
            }
            return deltaPc;
        }

        /// <summary>
        /// Second pass, after every line has run preresolve: label names become numbers. The value
        /// is shifted first, then for br and gpc made relative: a label at 0x40 seen from a br at
        /// 0x20 with shift 0 gives 0x40 - 0x20 - 10 = 22.
        /// </summary>
        public void resolve()
        {
            // do processing once we have all labels
            if (!m_immIsValue)
            {
                m_imm = m_labels.getLabel(m_immString);
                m_imm >>= m_immShr;
                if (m_immIsPcRelative)
                    m_imm = m_imm - m_pc - (2 * delaySlotLength);
            }
        }

        public uint getPc()
        {
            return m_pc;
        }
        #endregion

        /// <summary>
        /// Packs the word: the condition-code form puts opcode in bits 31..26 and cc in 25..24, the
        /// other form puts 3 in 31..30 and opcode in 29..24; both put the operand form in 23..21
        /// and operands in 20..0. Example: add.ts r1,r2,r3 gives opcode 2, cc 1, form 0 and
        /// operands 1&lt;&lt;14 | 2&lt;&lt;7 | 3 = 0x4103, so the word is 0x09004103.
        /// </summary>
        public void assemble()
        {
            int imm = 0;
            // Cleared on each call so only the org branch below sets it again.
            m_skip = false;

            if (isCommand)
            {
                if (m_commandName == "word")
                {
                    // A word line emits its immediate unchanged as the data word.
                    m_data = (uint)m_imm;
                    return;
                }

                if (m_commandName == "org")
                {
                    m_pc = (uint)m_imm;
                    m_skip = true;
                    return;
                }

                throw new Exception("illegal assembler command '" + m_commandName + "'");
            }

            switch (m_aibico)
            {
                case 0:
                    // Form 0: C, B and A fill three 7-bit register fields, which is why init
                    // limits registers to 0..127.
                    imm = (int)m_rc << 14 | (int)m_rb << 7 | (int)m_ra << 0;
                    break;
                case 1:
                    {
                        // Each immediate form keeps the remaining register fields at the top and
                        // puts the value width given to Immediate.translate in the low bits: 7 for
                        // forms 1, 2 and 4, 13 for forms 3, 5 and 6, 21 for form 7.
                        int immTmp = Immediate.translate((int)m_imm, 7, true);
                        imm = (int)m_rb << 14 | (int)m_ra << 7 | (immTmp & 0x7f) << 0;
                        break;
                    }
                case 2:
                    {
                        int immTmp = Immediate.translate((int)m_imm, 7, true);
                        imm = (int)m_rc << 14 | (int)m_ra << 7 | (immTmp & 0x7f) << 0;
                        break;
                    }
                case 3:
                    {
                        int immTmp = Immediate.translate((int)m_imm, 13, false);
                        imm = (int)m_ra << 14 | (int)immTmp << 0;
                        break;
                    }
                case 4:
                    {
                        int immTmp = Immediate.translate((int)m_imm, 7, false);
                        imm = (int)m_rc << 14 | (int)m_rb << 7 | (int)immTmp << 0;
                        break;
                    }
                case 5:
                    {
                        int immTmp = Immediate.translate((int)m_imm, 13, false);
                        imm = (int)m_rb << 14 | immTmp << 0;
                        break;
                    }
                case 6:
                    {
                        int immTmp = Immediate.translate((int)m_imm, 13, false);
                        imm = (int)m_rc << 14 | immTmp << 0;
                        break;
                    }
                case 7:
                    {
                        int immTmp;
                        // For form 7, PC-relative offsets, numeric values and resolved label
                        // values each call translate with different flags.
                        if (m_immIsPcRelative)
                        {
                            immTmp = Immediate.translate((int)m_imm, 21, true);
                        }
                        else if (m_immIsValue)
                        {
                            immTmp = Immediate.translate((int)m_imm, 21, false);
                        }
                        else
                        {
                            immTmp = Immediate.translate((int)m_imm, 21, false, true);
                        }
                        imm = immTmp & 0x1fffff;
                    }
                    break;
                default:
                    throw new Exception("Opcode has internal error??");
            }

            m_data = 0;
            if (m_withCondition)
            {
                m_data |= m_opcode << 26;
                m_data |= m_cc << 24;
            }
            else
            {
                // Bits 31..30 set to 3 mark the form without condition code; decode tests exactly
                // these bits to tell the two forms apart.
                m_data |= 3u << 30;
                m_data |= m_opcode << 24;
            }

            m_data |= m_aibico << 21;
            m_data |= (uint)imm;
        }

        /// <summary>
        /// Translates one parsed instruction into fields; called once from the constructor, and
        /// everything later uses only the fields set here.
        /// </summary>
        private void init(HOpcodeInfo iop)
        {
            m_immShr = iop.getImmediateShr();

            switch (iop.getOpcodeName())
            {
                case "word":
                    m_isCommand = true;
                    m_commandName = "word";
                    break;

                case "org":
                    m_isCommand = true;
                    m_commandName = "org";
                    break;

                default:
                    m_isCommand = false;
                    m_commandName = "";
                    break;
            }

            m_withCondition = true;
            m_executionPath = HOpcodeExecutionPath_e.inOrder;
            string opcodeName = iop.getOpcodeName();
            var op = m_hDesc.getOpcode(opcodeName);

            // translate opcode name to opcode enumeration
            if (op == null)
            {
                // Names missing from the table, including word and org, get id 0x2f with condition
                // code and the in-order path, so later table lookups by id still find an entry.
                m_opcode = 0x2f;
            }
            else
            {
                m_opcode = op.id;
                m_withCondition = op.hasCC;
                m_executionPath = op.path;
            }

            // translate condition name to condition enumeration
            if (m_withCondition)
            {
                switch (iop.getCondition())
                {
                    case HOpcodeInfo.condition_e.ever:
                        m_cc = 0;
                        break;

                    case HOpcodeInfo.condition_e.ts:
                        m_cc = 1;
                        break;

                    case HOpcodeInfo.condition_e.tc:
                        m_cc = 2;
                        break;

                    case HOpcodeInfo.condition_e.never:
                        m_cc = 3;
                        break;

                    default:
                        m_cc = 3;
                        break;
                }
            }
            else
            {
                m_cc = 0;
            }

            // Only br and gpc treat a label immediate as an offset from their own address in
            // resolve.
            m_immIsPcRelative = false;
            switch (iop.getOpcodeName())
            {
                case "br":
                case "gpc":
                    m_immIsPcRelative = true;
                    break;
                default:
                    break;
            }


            m_rc = iop.getDestinationRegister();
            m_rb = iop.getSourceBRegister();
            m_ra = iop.getSourceARegister();
            m_immIsValue = iop.isImmidiatValue();
            // With a label operand the number stays 0 until resolve fills it from the name.
            m_imm = m_immIsValue ? iop.getImmediate() : 0;
            m_immString = m_immIsValue ? "" : iop.getImmediateString();

            // The three register fields are 7 bits wide, so each register that is used must be in
            // 0..127.
            if (iop.isDestinationRegister())
            {
                if (m_rc < 0 || m_rc > 127)
                    throw new Exception("Destination register is out of range (r0..r127 != r" + m_rc + ")");
            }

            if (iop.isSourceBRegister())
            {
                if (m_rb < 0 || m_rb > 127)
                    throw new Exception("Source register (B) is out of range (r0..r127 != r" + m_rb + ")");
            }

            if (iop.isSourceARegister())
            {
                if (m_ra < 0 || m_ra > 127)
                    throw new Exception("Source register (A) is out of range (r0..r127 != r" + m_ra + ")");
            }

            // The code type says which of C, B and A the instruction has, and the register flags
            // say which of them are registers; any slot not a register sets its bit in m_aibico.
            // Example: CBA with C and A registers and B an immediate gives form 2.
            switch (iop.getCodeType())
            {
                case HOpcodeInfo.codeType_e.CBA:
                    if (iop.isDestinationRegister())
                    {
                        if (iop.isSourceBRegister())
                        {
                            if (iop.isSourceARegister())
                                m_aibico = 0;
                            else
                                m_aibico = 4;
                        }
                        else
                        {
                            if (iop.isSourceARegister())
                                m_aibico = 2;
                            else
                                m_aibico = 6;
                        }
                    }
                    else
                    {
                        if (iop.isSourceBRegister())
                        {
                            if (iop.isSourceARegister())
                                m_aibico = 1;
                            else
                                m_aibico = 5;
                        }
                        else
                        {
                            if (iop.isSourceARegister())
                                m_aibico = 3;
                            else
                                m_aibico = 7;
                        }
                    }
                    break;

                case HOpcodeInfo.codeType_e.BA:
                    if (iop.isSourceBRegister())
                    {
                        if (iop.isSourceARegister())
                            m_aibico = 1;
                        else
                            m_aibico = 5;
                    }
                    else
                    {
                        if (iop.isSourceARegister())
                            m_aibico = 3;
                        else
                            m_aibico = 7;
                    }
                    break;

                // BAS always sets the C bit and chooses only by B, so A is always encoded as a
                // register.
                case HOpcodeInfo.codeType_e.BAS:
                    if (iop.isSourceBRegister())
                        m_aibico = 1;
                    else
                        m_aibico = 3;
                    break;

                // Without a B slot bit 1 is always set, so only forms 2, 3, 6 and 7 are possible
                // here.
                case HOpcodeInfo.codeType_e.CA:
                    if (iop.isDestinationRegister())
                    {
                        if (iop.isSourceARegister())
                            m_aibico = 2;
                        else
                            m_aibico = 6;
                    }
                    else
                    {
                        if (iop.isSourceARegister())
                            m_aibico = 3;
                        else
                            m_aibico = 7;
                    }
                    break;

                // Without an A slot bit 2 is always set, so only forms 4 to 7 are possible here.
                case HOpcodeInfo.codeType_e.CB:
                    if (iop.isDestinationRegister())
                    {
                        if (iop.isSourceBRegister())
                            m_aibico = 4;
                        else
                            m_aibico = 6;
                    }
                    else
                    {
                        if (iop.isSourceBRegister())
                            m_aibico = 5;
                        else
                            m_aibico = 7;
                    }
                    break;

                case HOpcodeInfo.codeType_e.A:
                    if (iop.isSourceARegister())
                        m_aibico = 3;
                    else
                        m_aibico = 7;
                    break;

                case HOpcodeInfo.codeType_e.C:
                    if (iop.isDestinationRegister())
                        m_aibico = 6;
                    else
                        m_aibico = 7;
                    break;

                case HOpcodeInfo.codeType_e.NOTHING:
                    m_aibico = 7;
                    break;

                default:
                    m_aibico = 7;
                    break;
            }
        }

        /// <summary>
        /// Reverse of assemble: reads the fields back from the bit positions assemble writes them
        /// to. Only the fields used by the word's operand form are set.
        /// </summary>
        public void decode(uint din)
        {
            // Bits 31..30 equal to 3 only occur in the form without condition code, since
            // conditional ids stay below 0x30.
            if (extr(din, 31, 30) == 3)
            {
                // Ids without a case below keep the unknown path.
                m_executionPath = HOpcodeExecutionPath_e.unknownOutOfOrder;
                m_withCondition = false;
                m_opcode = extr(din, 29, 24);
                m_cc = 0;

                // Unconditional ids follow the table: ld, ldw, ldws and ldc take the memory path,
                // uexecs the uctrl path, and gssr and sssr run in order.
                switch (m_opcode)
                {
                    case 0x00:
                    case 0x01:
                    case 0x02:
                    case 0x06:
                        m_executionPath = HOpcodeExecutionPath_e.memoryOutOfOrder;
                        break;

                    case 0x05:
                        m_executionPath = HOpcodeExecutionPath_e.uctrlOutOfOrder;
                        break;
                    case 0x03:
                    case 0x04:
                        m_executionPath = HOpcodeExecutionPath_e.inOrder;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                m_withCondition = true;
                m_executionPath = HOpcodeExecutionPath_e.inOrder;
                m_opcode = extr(din, 31, 26);
                m_cc = extr(din, 25, 24);
                // The stores and uexec leave the in-order path, as the table says.
                var tmpOpcode = m_hDesc.getOpcode(m_opcode, true);
                if (tmpOpcode != null)
                    m_executionPath = tmpOpcode.path;
            }
            // Each case reads registers and immediate from the same positions assemble packed them
            // into for that form.
            m_aibico = extr(din, 23, 21);
            switch (m_aibico)
            {
                case 0:
                    m_rc = (int)extr(din, 20, 14);
                    m_rb = (int)extr(din, 13, 7);
                    m_ra = (int)extr(din, 6, 0);
                    m_imm = 0;
                    break;
                case 1:
                    m_rc = 0;
                    m_rb = (int)extr(din, 20, 14);
                    m_ra = (int)extr(din, 13, 7);
                    m_imm = (int)extr(din, 6, 0);
                    break;
                case 2:
                    m_rc = (int)extr(din, 20, 14);
                    m_rb = 0;
                    m_ra = (int)extr(din, 13, 7);
                    m_imm = (int)extr(din, 6, 0);
                    break;
                case 3:
                    m_rc = 0;
                    m_rb = 0;
                    m_ra = (int)extr(din, 20, 14);
                    m_imm = (int)extr(din, 13, 0);
                    break;
                case 4:
                    m_rc = (int)extr(din, 20, 14);
                    m_rb = (int)extr(din, 13, 7);
                    m_imm = (int)extr(din, 6, 0);
                    break;
                case 5:
                    m_rc = 0;
                    m_rb = (int)extr(din, 20, 14);
                    m_imm = (int)extr(din, 13, 0);
                    break;
                case 6:
                    m_rc = (int)extr(din, 20, 14);
                    m_rb = 0;
                    m_imm = (int)extr(din, 13, 0);
                    break;
                case 7:
                    m_rc = 0;
                    m_rb = 0;
                    // Form 7 takes all 21 operand bits as one immediate, sign-extended with bit 20
                    // as the sign.
                    m_imm = (int)exts(extr(din, 20, 0), 20);
                    break;
            }
        }

        /// <summary>
        /// Renders the current fields as one text line: the table name, a .ts, .tc or .nv suffix
        /// for cc 1 to 3 (cc 0 adds none), padded to 16 characters, then the operands. Also
        /// overwrites the execution path with the table's value. Unknown id and flag pairs print as
        /// error.
        /// </summary>
        public string trace()
        {
            string result = "";
            bool writeRC = false;
            // query this from the hcore opcode
            var tmpOpcode = m_hDesc.getOpcode(m_opcode, m_withCondition);
            if (tmpOpcode != null)
            {
                m_executionPath = tmpOpcode.path;
                writeRC = tmpOpcode.writeBack;
                result = tmpOpcode.name;
            }
            else
                result = "error";


            if (m_withCondition)
            {
                switch (m_cc)
                {
                    case 0:
                        break;

                    case 1:
                        result += ".ts";
                        break;

                    case 2:
                        result += ".tc";
                        break;

                    case 3:
                        result += ".nv";
                        break;
                }
            }
            // Example: 0x09004103 decodes to add with cc 1 and form 0, printing add.ts padded to
            // 16 characters followed by r1,r2,r3.
            result = string.Format("{0,-16}", result);
            // Destination can't be LAST for RF-writes
            if (writeRC)
            {
                // hold stands where C is not a register and last where B is not; bracketed parts
                // are shown as optional.
                switch (m_aibico)
                {
                    case 0:
                        result += string.Format("r{0},r{1},r{2}", m_rc, m_rb, m_ra);
                        break;
                    case 1:
                        // Immediates are masked to their field width and printed in hex: 7 bits as
                        // three digits, 14 bits as four, 21 bits as six.
                        result += string.Format("hold,r{0},r{1}[,${2:X3}]", m_rb, m_ra, (uint)(m_imm & 0x7f));
                        break;
                    case 2:
                        result += string.Format("r{0},last,r{1}[,${2:X3}]", m_rc, m_ra, (uint)(m_imm & 0x7f));
                        break;
                    case 3:
                        result += string.Format("hold,last,r{0}[,${1:X4}]", m_ra, (uint)(m_imm & 0x3fff));
                        break;
                    case 4:
                        result += string.Format("r{0},r{1},${2:X3}", m_rc, m_rb, (uint)(m_imm & 0x7f));
                        break;
                    case 5:
                        result += string.Format("hold,r{0},${1:X4}", m_rb, (uint)(m_imm & 0x3fff));
                        break;
                    case 6:
                        result += string.Format("r{0},last,${1:X4}", m_rc, (uint)(m_imm & 0x3fff));
                        break;
                    case 7:
                        result += string.Format("[hold,][last,]${0:X6}", (uint)(m_imm & 0x1fffff));
                        break;
                }
            }
            else
            {
                // Without write-back the destination C is not printed, so each form lists only B
                // and A or their placeholders.
                switch (m_aibico)
                {
                    case 0:
                        result += string.Format("r{1},r{2}", m_rc, m_rb, m_ra);
                        break;
                    case 1:
                        result += string.Format("r{0},r{1}[,${2:X3}]", m_rb, m_ra, (uint)(m_imm & 0x7f));
                        break;
                    case 2:
                        result += string.Format("last,r{1}[,${2:X3}]", m_rc, m_ra, (uint)(m_imm & 0x7f));
                        break;
                    case 3:
                        result += string.Format("last,r{0}[,${1:X4}]", m_ra, (uint)(m_imm & 0x3fff));
                        break;
                    case 4:
                        result += string.Format("r{1},${2:X3}", m_rc, m_rb, (uint)(m_imm & 0x7f));
                        break;
                    case 5:
                        result += string.Format("r{0},${1:X4}", m_rb, (uint)(m_imm & 0x3fff));
                        break;
                    case 6:
                        result += string.Format("last,${1:X4}", m_rc, (uint)(m_imm & 0x3fff));
                        break;
                    case 7:
                        result += string.Format("[last,]${0:X6}", (uint)(m_imm & 0x1fffff));
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// True for the opcodes that take neither the memory nor the uctrl path.
        /// </summary>
        public bool isInOrder()
        {
            return (m_executionPath == HOpcodeExecutionPath_e.inOrder);
        }

        public HOpcodeExecutionPath_e getExecutionPath()
        {
            return m_executionPath;
        }

        /// <summary>
        /// Text label for the execution path; any value outside the listed ones also returns
        /// unknown.
        /// </summary>
        public string getExecutionPathAsString()
        {
            switch (m_executionPath)
            {
                case HOpcodeExecutionPath_e.inOrder:
                    return ("in order");
                case HOpcodeExecutionPath_e.memoryOutOfOrder:
                    return ("memory");
                case HOpcodeExecutionPath_e.uctrlOutOfOrder:
                    return ("uctrl");
                case HOpcodeExecutionPath_e.unknownOutOfOrder:
                    return ("unknown");
                default:
                    return ("unknown");
            }
        }
    }
}
