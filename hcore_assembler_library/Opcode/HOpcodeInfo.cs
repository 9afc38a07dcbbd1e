/*
 * Holds the decoded fields of one assembler instruction while the parser builds it. These are an
 * optional label, the opcode mnemonic, the operand layout, the condition, destination and source
 * A/B register slots each paired with a flag saying whether a register is used, and an immediate
 * kept either as a number or as a label name with a shift count. The parser fills one instance
 * from grammar reductions, hands it to an HOpcode, and starts a new instance for the next
 * instruction.
 */
using System;
using xcore_tools.Data;

namespace hcore_assembler_library.Opcode
{
    public class HOpcodeInfo {

        /// <summary>
        /// Register number of the destination. setDestination forces it to 0 whenever the flag
        /// below is false, so it only means something when m_destIsRegister is true. The same
        /// pairing holds for source B and source A.
        /// </summary>
        private int m_destRegister = 0;
        private bool m_destIsRegister = false;

        private int m_sourceBRegister = 0;
        private bool m_sourceBIsRegister = false;

        private int m_sourceARegister = 0;
        private bool m_sourceAIsRegister = false;

        /// <summary>
        /// Starts as ever, and setCondition also falls back to ever for any string it does not
        /// recognise.
        /// </summary>
        private condition_e m_condition = condition_e.ever;

        /// <summary>
        /// Right-shift count attached to the immediate. The parser adds 8 for each gt token, so two
        /// of them store 16.
        /// </summary>
        private int m_immShrCount = 0;
        
        public enum codeType_e {
            CBA, BA, BAS, CA, CB, A, C, NOTHING
        }

        public enum condition_e {
            ever, ts, tc, never
        };


        /// <summary>
        /// Resets the fields through their setters. The three register flags end up true with
        /// register 0, whereas a newly constructed instance starts with them false. The condition
        /// ends up ever through the default branch of setCondition.
        /// </summary>
        public void clear() {
            line = null;
            setLabelName("");
            setOpcodeName("");
            setCodeType(codeType_e.NOTHING);
            setCondition("");
            setDestination(true, 0);
            setSourceB(true, 0);
            setSourceA(true, 0);
            setImmediate(0, 0);

        }

        public Line line { get; set; }

        private string m_labelName = "";
        private codeType_e m_codeType = codeType_e.NOTHING;

        public string m_cc = "";
        private string m_opcodeName = "";

        /// <summary>
        /// Chooses which immediate form is meaningful: true means m_imm, and false means
        /// m_immString together with m_immShrCount.
        /// </summary>
        private bool m_immIsValue = true;
        private long m_imm = 0;
        private string m_immString = "";


        public HOpcodeInfo() {}
        public HOpcodeInfo(Line iline) {
            line = iline;
        }

        public void setLabelName(string name ="")
        {
            m_labelName = name;

        }
        public string getLabelName()
        {
            return m_labelName;

        }
        public void setOpcodeName(string name = "")
        {
            m_opcodeName = name;
        }
        public string getOpcodeName() {
            return m_opcodeName;
        }
        public void setCodeType(codeType_e codeType = codeType_e.NOTHING) {
            m_codeType = codeType;
        }

        public codeType_e getCodeType() {
            return m_codeType;
        }

        /// <summary>
        /// Two-letter codes map to the enum, e.g. "ne" gives never. An empty or unknown string, as
        /// passed by clear and by the parser when no condition is written, gives ever.
        /// </summary>
        public void setCondition(string cc = "") {
            switch (cc) {
                case "ev": m_condition = condition_e.ever; break;
                case "ts": m_condition = condition_e.ts; break;
                case "tc": m_condition = condition_e.tc; break;
                case "ne": m_condition = condition_e.never; break;
                default: m_condition = condition_e.ever; break;
            }
        }
        public condition_e getCondition() {
            return m_condition;
        }

        /// <summary>
        /// Passing false discards the register argument, e.g. setDestination(false, 5) stores
        /// register 0.
        /// </summary>
        public void setDestination(bool isRegister, int register = 0) {
            m_destIsRegister = isRegister;
            m_destRegister = isRegister ? register : 0;
        }
        public int getDestinationRegister() {
            return m_destRegister;
        }
        public bool isDestinationRegister() {
            return m_destIsRegister;
        }

        public void setSourceB(bool isRegister, int register = 0) {
            m_sourceBIsRegister = isRegister;
            m_sourceBRegister = isRegister ? register : 0;
        }
        public int getSourceBRegister() {
            return m_sourceBRegister;
        }
        public bool isSourceBRegister() {
            return m_sourceBIsRegister;
        }

        public void setSourceA(bool isRegister, int register = 0) {
            m_sourceAIsRegister = isRegister;
            m_sourceARegister = isRegister ? register : 0;
        }
        public int getSourceARegister() {
            return m_sourceARegister;
        }

        public bool isSourceARegister() {
            return m_sourceAIsRegister;
        }

        /// <summary>
        /// Selects the numeric form; any label string from an earlier call stays stored but is
        /// ignored once m_immIsValue is true.
        /// </summary>
        public void setImmediate(long imm, int shrCount = 0) {
            m_immIsValue = true;
            m_imm = imm;
            m_immShrCount = shrCount;
        }
        public int getImmediateShr() {
            return m_immShrCount;
        }
        /// <summary>
        /// Label form of the immediate: only the name and shift count are stored. isImmidiatValue
        /// then returns false, so callers read getImmediateString rather than getImmediate.
        /// </summary>
        public void setImmediate(string imm,int shrCount = 0) {
            m_immIsValue = false;
            m_immString = imm;
            m_immShrCount = shrCount;
        }
        public bool isImmidiatValue() {
            return m_immIsValue;
        }

        public Int64 getImmediate() {
            return m_imm;
        }
        public string getImmediateString() {
            return m_immString;

        }

        /// <summary>
        /// Provides a debug output string.
        /// </summary>
        public string printable()
        {
            return string.Format("LABEL = {0} OPCODE = {1} CC = {2} DRR = {3} DR = {4} DBR = {5} DB = {6} DAR = {7} DR = {8} IMV = {9} IMM = {10} IMMSTR = {11} SHRC = {12}"
                , m_labelName, m_opcodeName, m_condition.ToString(),
                m_destIsRegister, m_destRegister, m_sourceBIsRegister, m_sourceBRegister, m_sourceAIsRegister, m_sourceARegister,
                m_immIsValue, m_imm, m_immString, m_immShrCount );
        }

    }
}
