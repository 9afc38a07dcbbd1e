using System;
using System.Linq;
using System.Text;

namespace ucore_emulator.core {
    /// <summary>
    /// Condition of a conditional operation: always, when T is set, when T is clear, or never.
    /// </summary>
    public enum hcondition_t {
        hcc_ever, hcc_ts, hcc_tc, hcc_never
    }

    /// <summary>
    /// Members take implicit values from zero in order, so the group comments below only mark
    /// ranges; adding a member shifts every later value.
    /// </summary>
    public enum hopcode_t {
        hope_move,         // moveq*  - move register (poss. cond.)
        hope_moveh,       // moveq*  - move register (poss. cond.)
        hope_add,           // addq*   - add registers, without register change (poss. cond.)
        hope_sub,           // subq*   - substract registers, without register change (poss. cond.)
        hope_cmplo,      // cmpqlo* - compare unsigned lower ('a' or T or !C) without register change (poss. cond.)
        hope_cmplos,  // cmpqlos*  - compare unsigned lower or same ('a' or T or !C) without register change (poss. cond.)
        hope_cmple,       // cmpqle*  - compare signed lower or equal ('le' or 'T or !N or V') without register change (poss. cond.)
        hope_cmples,   // cmpqles*  - compare signed lower or equal same ('le' or 'T or !N or V') without register change (poss. cond.)
        hope_cmpeq,      // cmpqe*  - compare equal (poss. cond.)
        hope_jmp,           // jmp*    - Jump
        hope_br,            // br*     - Branch (relative)
        hope_gpc,          // gpc*    - Branch (relative) with return

        // Opcodes that perform a real ALU operation
        hope_and,             // and*  - Logical AND with destination register change (poss. cond.)
        hope_or,              // or*   - Logical OR with destination register change (poss. cond.)
        hope_xor,             // xor*  - Logical XOR with destination register change (poss. cond.)
        hope_bic,             // bic*  - Logical AND with inversion with destination register change (inversion is applied to SX, poss. cond.)
        hope_mul,             // mul*  - 16/16bit multiply with 32bit result and destination register change (poss. cond.)
        hope_mulh,           // mulh*  - Take 16bit MSBs of results of mulh
        hope_lsr,             // lsr*  - Logical shift right with destination register change (poss. cond.)
        hope_lsl,             // lsl*  - Logical shift left with destination register change (poss. cond.)
        hope_asr,             // asr*  - Arithmetic shift right with destination register change (poss. cond.)

        // Memory operations
        hope_st,               // stq*    - Store Q16 value to memory
        hope_stw,            // stwq*   - Store (word) Q32 value to memory
        hope_uexec,         // uexec   - External Decoder interface (data received in Qd)
        hope_idle,           // idle    - nothing but increment PC during idle periods
        hope_dump,          // dump    - Output Debug information
        hope_nop,           // nop*    - nop depending on condition -> poss. used as register change

        // Memory read
        hope_ld,             // ldq*    - Read Q16 value from memory
        hope_ldw,            // ldwq*   - Read Q32 value from memory
        hope_ldws,          // ldwsq*   - Read Q32 value from memory and SWAP the two Q16 values

        // SSR operations (group uop id with id 2)
        hope_gssr,           // gssr      - Get Status Register
        hope_sssr,           // sssr      - Set Status Register

        // alternative external decoder group
        hope_uexecs,        // uexecs    - External Decoder interface (data received in Part of du32_t at Qd/Qd+1)

        // div unit (id 5)
        hope_udivinit,     // udivinit - Setup the div unit
        hope_udivstep,     // udivstep - perform one div step
        hope_udivgrem,    // udivgrem - get the division remainder

        /// <summary>
        /// Like sub but with the operands exchanged.
        /// </summary>
        hope_rsub,          // rsub*   - substract registers, without register change (poss. cond.) and swap operands

        // Logi operations (group uop id with id 9)
        hope_stc,             // stcq* - Same as st but use complementary Qd
        hope_ldc,             // ldcq* - Same as st but use complementary Qd

        // emulator opcodes
        hope_roe,             // roe* - read message 'opened' bit -> move carry to Qd
        hope_skip,           // skip Qd uimm8 - skip uimm8 instructions - poss. cond.

        /// <summary>
        /// Keep last so every valid opcode has a lower value.
        /// </summary>
        hope_illegal       // Illegal instruction -> poss. used as lock
    }
}
