/*
 * Simulates the execute stage of an hcore pipeline. Each process call first applies pending
 * configuration writes to the pc. It then checks the decoded instruction's condition against the t
 * flag and runs its ALU, compare, branch, system-register, multiply, load/store, micro-controller
 * or idle operation, producing the stage-5 output and the next pc. Loads and stores go into a
 * private request queue that memorySend drains onto ext_bus in the same call. Load results wait in
 * a return queue and are written back only on a later cycle in which the current instruction does
 * not write a register. Micro-controller requests go into one queue shared by every instance
 * behind a static lock, and the replies that arrive through pushFifoFromUctrl are paired in order
 * with the destination registers recorded by uexecs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ucore_emulator.core.components;
using ucore_emulator.core.components.stages;
using ucore_emulator.core.components.stages_hcore;
using xcore_tools.Common;

namespace ucore_emulator.core.stages_hcore
{
    public class s4_execute : bitExtraction, IStage, xcore_tools.IPrint
    {
        /// <summary>
        /// One request to the micro controller; id carries the sending core because the queue is
        /// shared by all cores, and doReturn is true only for uexecs, which expects a reply.
        /// </summary>
        public struct ooToUctrl
        {
            public bool doReturn;
            public uint id;
            public uint code;
            public uint address;
            public uint data;

        }
        /// <summary>
        /// Numbered from 0 in declaration order, so ootu_call is 3 and ootu_freesem is 9; process
        /// copies the raw low byte of c into ooToUctrl.code rather than a value of this enum.
        /// </summary>
        public enum ooUctrlCodes
        {
            ootu_nop = 0,
            ootu_setparam,
            ootu_getparam,
            ootu_call,
            ootu_semst,
            ootu_semld,
            ootu_seminc,
            ootu_semdec,
            ootu_allocsem,
            ootu_freesem
        }
        /// <summary>
        /// One entry is queued per uexecs and consumed in FIFO order by uctrlRecive, so the n-th
        /// reply from the micro controller is written to the register named by the n-th uexecs.
        /// </summary>
        public struct ooUctrlDestHold
        {
            public uint rc; // destination register at execution
        }
        public struct ooFromUctrl
        {
            public uint data;
        }
        /// <summary>
        /// Lock and queue are both static, so every s4_execute instance pushes into the same queue,
        /// and every access, including reset, goes through this lock.
        /// </summary>
        private static object m_fifoToUctrlLock = new object();
        private static Queue<ooToUctrl> m_fifoToUctrl = new Queue<ooToUctrl>(256);

        /// <summary>
        /// Because the queue is shared, this reports whether any core has a pending request, not
        /// just this one.
        /// </summary>
        public bool hasFifoToUctrlData
        {
            get 
            { 
                bool data=false;
                if (m_fifoToUctrlLock != null)
                {
                    lock (m_fifoToUctrlLock)
                    {
                        if (m_fifoToUctrl != null)
                        {
                            data = m_fifoToUctrl.Count > 0;
                        }
                    }
                }
                return data;
            }
        }

        /// <summary>
        /// Entries come out in push order across all cores; Queue.Dequeue throws
        /// InvalidOperationException on an empty queue, so callers check hasFifoToUctrlData first.
        /// </summary>
        public ooToUctrl popFifoToUctrlData()
        {
            ooToUctrl data;

            lock (m_fifoToUctrlLock)
            {
                data = m_fifoToUctrl.Dequeue();
            }
            return data;
        }

        /// <summary>
        /// This may be called from the uctrl side, so it takes the lock that uctrlRecive also
        /// takes to dequeue on the core side.
        /// </summary>
        public void pushFifoFromUctrl(ooFromUctrl from)
        {
            lock (m_fifoFromUctrlLock)
            {
                m_fifoFromUctrl.Enqueue(from);
            }
        }

        /// <summary>
        /// A completed load: the value read from the bus and the destination register it must be
        /// written to.
        /// </summary>
        private struct ooFromMemory
        {
            public uint data;
            public uint rc;
        }
        /// <summary>
        /// There is no store code for the cached store; stc is queued as oomc_st after writing the
        /// dcache itself.
        /// </summary>
        private enum ooMemoryCodes
        {
            oomc_ld = 0,
            oomc_ldw,
            oomc_ldws,
            oomc_ldc,
            oomc_st,
            oomc_stw
        }
        /// <summary>
        /// A queued bus access; rc names the destination register for loads and is 0 for stores.
        /// </summary>
        private struct ooToMemory
        {
            public ooMemoryCodes code;
            public uint address;
            public uint data;
            public uint rc;
        }
        /// <summary>
        /// Filled during process and drained completely by memorySend in the same call, so it is
        /// empty again when process returns.
        /// </summary>
        private Queue<ooToMemory> m_fifoToMemory = new Queue<ooToMemory>(256);
        private Queue<ooFromMemory> m_fifoFromMemory = new Queue<ooFromMemory>(256); // use rc as address for register file

        /// <summary>
        /// Guards m_fifoFromUctrl; both pushFifoFromUctrl and uctrlRecive take it before touching
        /// the queue.
        /// </summary>
        private object m_fifoFromUctrlLock = new object();
        private Queue<ooFromUctrl> m_fifoFromUctrl = new Queue<ooFromUctrl>(256);
        private Queue<ooUctrlDestHold> m_fifoUctrlDestHold = new Queue<ooUctrlDestHold>(256);

        private xcore_tools.IPrint m_iprint;
        private ext_bus m_bus;
        private components.hcore_ctrl m_hcore_ctrl;
        private components.stages_hcore.hDCache m_dcache;
        /// <summary>
        /// Counted only by ldc, from whether the dcache already held the load address.
        /// </summary>
        public ulong m_dcacheHit;
        public ulong m_dcacheMiss;

        private uint locked_pc;

        /// <summary>
        /// Configuration writes in process update this along with pc, so a later reset() restarts
        /// from the most recently configured address.
        /// </summary>
        public uint pc_reset = 0xD0100000;
        public uint pc = 0xD0100000;
        private uint m_hcore_id;
        /// <summary>
        /// Result register: ALU results land here, it is the c operand whenever b_as_reg_out is
        /// false, and it is copied to dout.rc_data on every non-reset cycle.
        /// </summary>
        public uint last;
        public bool t; // one bit condition register
        /// <summary>
        /// Set when an idle instruction finds no thread response; process clears it at the start of
        /// each call.
        /// </summary>
        public bool idle;

        /// <summary>
        /// Filled from the thread-control response when an idle instruction resumes.
        /// </summary>
        private uint pa_handover_address;
        private uint pa_jump_address;
        private uint pa_max_cores;
        private uint pa_current_core;
        private uint m_total_core_count;

        private hc_s4_out_s5_in m_out = new hc_s4_out_s5_in();
        public hc_s4_out_s5_in dataOut
        {
            get { return m_out; }
        }

        private hcore_thread_ctrl m_thread_ctrl;
        /// <summary>
        /// skipCount counts executed skip instructions; cycleCount is incremented on every process
        /// call, reset cycles included.
        /// </summary>
        public ulong skipCount, cycleCount;
        
        // simple multiplier delay
        delay<long> m_mulDelay = new delay<long>(3);

        /// <summary>
        /// Only stores collaborators; pc keeps its field-initializer value until a configuration
        /// write or reset() changes it.
        /// </summary>
        public s4_execute(ext_bus bus, xcore_tools.IPrint iprint, uint ihcore_id, hcore_thread_ctrl thread_ctrl,uint total_core_count, hcore_ctrl hcore_ctrl, hDCache dcache)
        {
            this.m_dcache = dcache;
            m_iprint = iprint;
            this.m_bus = bus;
            m_hcore_id = ihcore_id;
            idle = false;
            this.m_thread_ctrl = thread_ctrl;
            this.m_total_core_count = total_core_count;
            this.m_hcore_ctrl = hcore_ctrl;
        }

        /// <summary>
        /// Clears every queue, counter, t and the register offset, then returns pc to pc_reset.
        /// Clearing the static to-uctrl queue drops pending requests from all cores, not just this
        /// one. last and the multiplier delay contents are left as they are.
        /// </summary>
        public void reset()
        {
            m_fifoUctrlDestHold.Clear();
            m_fifoFromMemory.Clear();
            m_fifoFromUctrl.Clear();
            m_fifoToMemory.Clear();
            lock (m_fifoToUctrlLock)
            {
                m_fifoToUctrl.Clear();
            }
            m_dcacheHit = 0;
            m_dcacheMiss = 0;
            pc = pc_reset;
            idle = false;
            t = false;
            skipCount = 0;
            cycleCount = 0;
            m_roffset = 0;
        }

        /// <summary>
        /// Advances the stage by one cycle. dump is raised by a dump instruction, isIdle reports an
        /// idle instruction that found no work, and while reset is true only configuration writes
        /// are applied and pc is held.
        /// </summary>
        internal void process(bool lockPc, hc_s3_out_s4_in din, out hc_s4_out_s5_in dout, bool reset, out bool isIdle, out bool regLock, out bool dump)
        {
            dump = false;
            cycleCount++;

            // Address 0 sets the upper and address 1 the lower half of pc; for example, writing
            // 0xD010 to 0 and then 0x0000 to 1 gives pc 0xD0100000. Any other address throws.
            while (m_hcore_ctrl.hasData(m_hcore_id))
            {
                ctrl_struct cs = m_hcore_ctrl.getData(m_hcore_id);
                switch (cs.address)
                {
                    case 0:
                        pc = ((pc & 0x0000FFFF) | ((uint)cs.data << 16));
                        pc_reset = pc;
                        break;
                    case 1:
                        pc = ((pc & 0xFFFF0000) | cs.data);
                        pc_reset = pc;
                        break;
                    default:
                        throw new Exception("HCore " + m_hcore_id + " got illegal config data\n");
                }
            }
            dout = m_out;
            dout.debug_pc = din.debug_pc;
            // Operand b is either register ra or the immediate; operand c is either register rb or
            // the result register last.
            uint b = (din.a_as_reg_out) ? din.ra_data : din.imm_out;
            uint c = (din.b_as_reg_out) ? din.rb_data : last;
            regLock = false;

            idle = false;

            // Write-back defaults to off and to the instruction's own destination; later steps may
            // redirect it to a memory or uctrl result.
            dout.rc_we = false;
            dout.rc = din.rc_through_out;
            dout.rc_unlock = false;
            dout.en_roffset_en = false;
            dout.roffset = m_roffset;

            // npc stays at pc while reset is held, so pc does not move during reset.
            uint npc = pc;
            uint add = b + c;
            long mul,mul_delayed;
            mul = (long)c * (long)b;
            // The product is pushed into the delay on every cycle, whatever the opcode, so mul and
            // mulh read the value the delay hands back, not this cycle's c*b.
            mul_delayed = m_mulDelay.process(mul);

            if (!reset)
            {
                // Instructions are 2 bytes apart, so sequential flow adds 2.
                npc =pc+2;
                // hcc_ever always passes, hcc_ts needs t set and hcc_tc needs t clear; an
                // instruction whose condition fails writes nothing and has no effect, but pc still
                // advances by 2.
                if ((din.condition_out == hcondition_t.hcc_ever) ||
                     ((din.condition_out == hcondition_t.hcc_ts) && (t)) ||
                     ((din.condition_out == hcondition_t.hcc_tc) && (!t)))
                {
                    if (din.c_as_reg_out)
                    {
                        // The register write is enabled only when the destination really is a
                        // register.
                        dout.rc_we = din.rc_we_through_out;
                    }
                }

                if ((din.condition_out == hcondition_t.hcc_ever) ||
                     ((din.condition_out == hcondition_t.hcc_ts) && (t)) ||
                     ((din.condition_out == hcondition_t.hcc_tc) && (!t)))
                {
                    switch (din.opcode_out)
                    {
                        case hopcode_t.hope_skip: // branches and skips
                            // Holding npc at pc keeps pc from advancing this cycle.
                            npc = pc;
                            skipCount++;
                            break;
                        case hopcode_t.hope_dump:
                            dump = true;
                            break;

                        /* arithmetic and logic ops*/
                        case hopcode_t.hope_move:
                            last = b;
                            break;
                        case hopcode_t.hope_moveh:
                            // Example: b=0x1234, c=0xABCD5678 gives 0x12345678.
                            last = (b << 16) | (c & 0xFFFF);
                            break;
                        case hopcode_t.hope_add:
                            last = add;
                            break;
                        case hopcode_t.hope_sub:
                            // sub takes b from c: c=5, b=3 gives 2; rsub below gives b-c, which
                            // wraps to 0xFFFFFFFE for the same operands.
                            last = c - b;
                            break;
                        case hopcode_t.hope_rsub:
                            last = b - c;
                            break;
                        case hopcode_t.hope_and:
                            last = b & c;
                            break;
                        case hopcode_t.hope_or:
                            last = b | c;
                            break;
                        case hopcode_t.hope_xor:
                            last = b ^ c;
                            break;
                        case hopcode_t.hope_bic:
                            // Clears in c the bits set in b: c=0xFF, b=0x0F gives 0xF0.
                            last = c & (~b);
                            break;
                        case hopcode_t.hope_asr:
                            // Arithmetic shift: c=0x80000000, b=4 gives 0xF8000000. C# uses only
                            // the low 5 bits of the shift count, so b=36 also shifts by 4.
                            last = (uint)((int)c >> (int)b);
                            break;
                        case hopcode_t.hope_lsr:
                            // Logical shift with the same 5-bit count masking: c=0x80000000, b=4
                            // gives 0x08000000.
                            last = c >> (int)b;
                            break;
                        case hopcode_t.hope_lsl:
                            last = c << (int)b;
                            break;
                        case hopcode_t.hope_cmplo:
                            // The compares only set t. With c=0xFFFFFFFF and b=1, cmplo is false
                            // because the unsigned value is large, while cmplos is true because
                            // the signed value is -1.
                            t = (uint)c < (uint)b;
                            break;
                        case hopcode_t.hope_cmplos:
                            t = (int)c < (int)b;
                            break;
                        case hopcode_t.hope_cmple:
                            t = (uint)c <= (uint)b;
                            break;
                        case hopcode_t.hope_cmples:
                            t = (int)c <= (int)b;
                            break;
                        case hopcode_t.hope_cmpeq:
                            t = c == b;
                            break;
                        case hopcode_t.hope_br:
                            // PC-relative with bit 0 of b cleared: pc=0xD0100000, b=0x11 gives
                            // 0xD0100010, wrapping modulo 2^32.
                            npc = (uint)((uint)pc + (b & 0xFFFFFFFE)); // set lsb always to zero
                            break;
                        case hopcode_t.hope_jmp:
                            // Absolute target b+c with bit 0 cleared.
                            npc = (uint)((add) & 0xFFFFFFFE); // set lsb always to zero
                            break;
                        case hopcode_t.hope_gpc:
                            // Computes the same even offset as br but stores the address in last
                            // instead of jumping.
                            last = (uint)((uint)pc + (b & 0xFFFFFFFE)); // set lsb always to zero
                            break;
                        case hopcode_t.hope_gssr:
                            // Selectors are matched against all of b. Selector 2 and any unknown
                            // selector fall to the default, which returns the low 4 bits of b
                            // itself.
                            switch (b)
                            {
                                case 0x000: // hcore id
                                    last = m_hcore_id;
                                    break;
                                case 0x001: // total core count
                                    last = m_total_core_count;
                                    break;
                                case 0x003: // roffset
                                    last = m_roffset & 0x7F;
                                    break;
                                default:
                                    last = b & 0xF;
                                    break;
                            }
                            break;
                        case hopcode_t.hope_sssr:
                            // Only the low 4 bits of b select, so 0x13 also writes the offset, and
                            // only selector 3 has any effect.
                            uint sp = b & 0xF;
                            switch (sp)
                            {
                                case 0x003: //roffset
                                    m_roffset = c & 0x7F;
                                    // The new offset is published on dout in the same cycle it is
                                    // set.
                                    dout.roffset = m_roffset;
                                    break;
                            }
                            break;
                        case hopcode_t.hope_roe:
                            // Passes a 7-bit register number from c and a flag from bit 0 of b to
                            // the next stage; en_roffset_en is cleared again at the start of every
                            // cycle.
                            dout.en_roffset_num = c & 0x7F;
                            dout.en_roffset_data = ((b & 1) == 1);
                            dout.en_roffset_en = true;
                            break;
                        case hopcode_t.hope_mul:
                            // Low and high halves of the 64-bit product: c=b=0x10000 gives
                            // 0x100000000, so mul yields 0 and mulh yields 1. The arithmetic shift
                            // on long does not affect the 32 bits kept.
                            last = (uint)(mul_delayed & 0x00000000FFFFFFFF);
                            break;
                        case hopcode_t.hope_mulh:
                            last = (uint)(mul_delayed >> 32);
                            break;
                        /*memory*/
                        case hopcode_t.hope_ld:
                        // Loads address b+c, write nothing now, and deliver their result through
                        // the return queue on a later cycle.
                        case hopcode_t.hope_ldw:
                        case hopcode_t.hope_ldws:
                        case hopcode_t.hope_ldc:
                            ooToMemory tm = new ooToMemory();
                            tm.address = add;
                            tm.data = 0;
                            
                            if (din.opcode_out == hopcode_t.hope_ld)
                            {
                                tm.code = ooMemoryCodes.oomc_ld;
                            }
                            else if (din.opcode_out == hopcode_t.hope_ldc)
                            {
                                uint cd;
                                // The dcache is only probed here to count hits and misses. The
                                // load is queued to the bus either way, and memorySend then fills
                                // the cache.
                                if (m_dcache.read(tm.address, out cd))
                                {
                                    m_dcacheHit++;
                                }
                                else
                                {
                                    m_dcacheMiss++;
                                }
                                tm.code = ooMemoryCodes.oomc_ldc;
                            }
                            else if (din.opcode_out == hopcode_t.hope_ldw)
                            {
                                tm.code = ooMemoryCodes.oomc_ldw;
                            }
                            else if (din.opcode_out == hopcode_t.hope_ldws)
                            {
                                tm.code = ooMemoryCodes.oomc_ldws;
                            }
                            tm.rc = din.rc_through_out;
                            // memorySend performs this read later in the same call, but
                            // memoryRecive has already run, so the value reaches the register no
                            // earlier than the next cycle.
                            m_fifoToMemory.Enqueue(tm);
                            break;
                        case hopcode_t.hope_st:
                        case hopcode_t.hope_stw:
                        case hopcode_t.hope_stc:
                            ooToMemory r = new ooToMemory(); 
                            // Stores use base b plus imm_out extended by bitExtraction.exts at
                            // width 6, and store the value c; the long sum is cut back to 32 bits.
                            r.address = (uint)((long)b + bitExtraction.exts(din.imm_out, 6));
                            r.data = c;
                            r.rc = 0;
                            if (din.opcode_out == hopcode_t.hope_st)
                            {
                                r.code = ooMemoryCodes.oomc_st;
                            }
                            else if (din.opcode_out == hopcode_t.hope_stc)
                            {
                                r.code = ooMemoryCodes.oomc_st;
                                // Writes through to the dcache, then goes to the bus as an
                                // ordinary word store.
                                m_dcache.write(r.address, r.data);
                            }
                            else if (din.opcode_out == hopcode_t.hope_stw)
                            {
                                // memorySend writes only the low 16 bits for this code.
                                r.code = ooMemoryCodes.oomc_stw;
                            }

                            m_fifoToMemory.Enqueue(r);
                            break;
                        /* micro controller */
                        case hopcode_t.hope_uexec:
                        case hopcode_t.hope_uexecs:
                            // data is b unchanged. address and code are taken from c with
                            // bitExtraction.extr at bit positions 15..8 and 7..0.
                            ooToUctrl t1;
                            if (din.opcode_out == hopcode_t.hope_uexec)
                            {
                                t1.doReturn=false;
                            }
                            else if (din.opcode_out == hopcode_t.hope_uexecs)
                            {
                                t1.doReturn = true;
                                ooUctrlDestHold t2;
                                // Records where the reply must go; without this entry uctrlRecive
                                // throws when the reply arrives.
                                t2.rc = din.rc_through_out;
                                m_fifoUctrlDestHold.Enqueue(t2);
                            }
                            else
                            {
                                throw new Exception("hcore:execute Error: illegal opcode");
                            }
                            t1.id = m_hcore_id;
                            t1.data = b;
                            t1.address = bitExtraction.extr(c, 15, 8);
                            t1.code = bitExtraction.extr(c, 7, 0);
                            // Taken because the queue is static and is also read through
                            // hasFifoToUctrlData and popFifoToUctrlData.
                            lock(m_fifoToUctrlLock){
                                m_fifoToUctrl.Enqueue(t1);
                            }
                            break;
                        case hopcode_t.hope_idle:
                            bool resp_ok;
                            // If thread control has work for this core, the core jumps to it.
                            // Otherwise pc is held and idle is raised, so the idle instruction
                            // keeps waiting.
                            hcore_thread_response resp = m_thread_ctrl.popResponse(m_hcore_id, out resp_ok);
                            
                            if (resp_ok)
                            {
                                pa_handover_address = resp.handover_address;
                                pa_current_core = resp.current_core;
                                pa_jump_address = resp.jump_address;
                                pa_max_cores = resp.max_cores;
                                npc = pa_jump_address;
                            }
                            else
                            {
                                npc = pc;
                                idle = true;
                            }
                            break;
                        default:
                            break;
                    }

                }                    
                
                // Copied every cycle, even for instructions that did not change last; rc_we
                // decides whether it is used.
                dout.rc_data = last;

                // At most one value is written back per cycle. The instruction's own write wins,
                // then a memory result, then a uctrl reply, because uctrlRecive is tried only if
                // rc_we is still false after memoryRecive.
                if (dout.rc_we == false)
                {
                    memoryRecive(dout);
                    if (dout.rc_we == false)
                        uctrlRecive(dout);
                }
                // Runs after the receive step, so this cycle's loads can only be written back on a
                // later cycle.
                memorySend(ref dump);
            }
            isIdle = idle;
            // pc is committed only here, after every opcode and the reset case have chosen npc.
            pc = npc;
            dout.pc_out = npc;
        }


        /// <summary>
        /// Writes one micro-controller reply to the destination register held for it and sets
        /// rc_unlock to release that register. The lock covers the whole if statement.
        /// </summary>
        private void uctrlRecive(hc_s4_out_s5_in dout)
        {
            /* write data from uctrl to reg */
            lock (m_fifoFromUctrlLock)
            if (m_fifoFromUctrl.Count != 0){
                // A reply with no recorded destination means the uexecs/reply pairing is out of
                // step, so the simulation stops.
                if (m_fifoUctrlDestHold.Count == 0){
                    throw new Exception("hcore:execute Error: got incomming data from uctrl but no destination is available!");
                }
                ooFromUctrl u = m_fifoFromUctrl.Dequeue();
                ooUctrlDestHold h = m_fifoUctrlDestHold.Dequeue();
                dout.rc_data = u.data;
                dout.rc = h.rc;
                dout.rc_we = true;
                dout.rc_unlock = true;
            }

        }
        /// <summary>
        /// Moves at most one completed load per cycle into the write-back fields and releases its
        /// destination register.
        /// </summary>
        private void memoryRecive(hc_s4_out_s5_in dout)
        {
            /* write data from memory to reg */
            if (m_fifoFromMemory.Count != 0){
                ooFromMemory q = m_fifoFromMemory.Dequeue();
                dout.rc_data = q.data;
                dout.rc = q.rc;
                dout.rc_we = true;
                dout.rc_unlock = true;
            }
        }
        /// <summary>
        /// Performs every queued bus access in queue order; loads turn into entries of
        /// m_fifoFromMemory for later write-back.
        /// </summary>
        private void memorySend(ref bool dump)
        {
            while (m_fifoToMemory.Count != 0)
            {
                ooToMemory q = m_fifoToMemory.Dequeue();
                switch (q.code)
                {
                    case ooMemoryCodes.oomc_st:
                        m_bus.write(q.address, q.data);
                        break;
                    
                    case ooMemoryCodes.oomc_stw:
                        // Only the low half of the data is stored: 0x12345678 writes 0x5678.
                        ushort r = (ushort)(q.data);
                        m_bus.write(q.address, r);
                        break;
                    
                    case ooMemoryCodes.oomc_ld: 
                        uint x;
                        m_bus.read(q.address, out x);
                        ooFromMemory t;
                        t.data = x;
                        t.rc = q.rc;
                        m_fifoFromMemory.Enqueue(t);
                        break;

                    case ooMemoryCodes.oomc_ldc:
                        uint cl;
                        m_bus.read(q.address, out cl);
                        // Fills the dcache with the word just read, so a later ldc of the same
                        // address can count as a hit.
                        m_dcache.write(q.address, cl);
                        ooFromMemory tc;
                        tc.data = cl;
                        tc.rc = q.rc;
                        m_fifoFromMemory.Enqueue(tc);
                        break;


                    case ooMemoryCodes.oomc_ldw:
                    case ooMemoryCodes.oomc_ldws:
                        ushort y;
                        m_bus.read(q.address, out y);
                        ooFromMemory t1 = new ooFromMemory();
                        // ldw zero-extends: 0x8001 becomes 0x00008001.
                        if (q.code == ooMemoryCodes.oomc_ldw)
                        {
                            t1.data = y;
                        }
                        else if (q.code == ooMemoryCodes.oomc_ldws)
                        {
                            // Shifting left then arithmetically right by 16 sign-extends: 0x8001
                            // becomes 0x80010000 and then 0xFFFF8001.
                            int t2 = y;
                            t2=t2<<16;
                            t2 = t2 >> 16;
                            t1.data = (uint)t2;
                        }
                        t1.rc = q.rc;
                        m_fifoFromMemory.Enqueue(t1);
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards output to the IPrint supplied at construction.
        /// </summary>
        public void print(string txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }
        /// <summary>
        /// 7-bit register offset, set by sssr selector 3, read by gssr selector 3, and copied to
        /// dout.roffset every cycle.
        /// </summary>
        private uint m_roffset;

        private uint udiv_remainder;
        private uint udiv_qoutient;
        private uint udiv_divisor;
        private uint udiv_divident;
        private uint udiv_counter;
    }
}
