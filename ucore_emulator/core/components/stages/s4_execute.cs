/*
 * Executes one decoded instruction per call to process. The first switch computes the ALU result,
 * flags, memory request or external-bus access for the opcode. A second pass picks the next PC and
 * may turn a jump or branch into an interrupt entry. Processor state (PC, stack pointer, T and V
 * flags, multiply high word, external page and divider registers) lives in fields of this stage
 * and carries across calls until reset. Results go to the next stage through m_out. External loads
 * happen in two steps: request opcodes read the bus at once and queue the word, and ope_eld later
 * dequeues words in FIFO order.
 */
using System;
using System.Collections.Generic;
using ucore_emulator.core.components.stages.execute_extensions;
using xcore_tools.Common;
using xcore_tools;

namespace ucore_emulator.core.components.stages
{
    public class s4_execute : bitExtraction, IStage,IPrint
    {
        /// <summary>
        /// Words read by the external request opcodes wait here until ope_eld takes them out; reset
        /// clears it.
        /// </summary>
        public Queue<ushort> m_extLoadQueue = new Queue<ushort>();

        IPrint m_iprint;

        public l2d l2d { get { return m_l2d; } }
        l2d m_l2d;

        /// <summary>
        /// Selectors set through setssr registers 4 and 5 and passed to every m_l2d.step call;
        /// l2d_outdata receives the output data of step.
        /// </summary>
        int l2d_rsel;
        int l2d_wsel;
        ushort l2d_outdata;

        /// <summary>
        /// m_pc holds the address of the instruction being executed and is replaced by the chosen
        /// next address at the end of process. The stored PC, T and V are saved when an interrupt
        /// is taken and restored by ope_rti.
        /// </summary>
        public ushort m_pc;
        public ushort m_stored_pc;
        /// <summary>
        /// The stack grows downward: push decrements before writing, pop reads and then increments,
        /// starting from 0x8000 after reset.
        /// </summary>
        public ushort m_sp;
        /// <summary>
        /// Base for external addressing: ope_espage sets the high half from its first operand and
        /// the low half from its second, and est/erqld add a register offset to it.
        /// </summary>
        public UInt32 m_espage;
        /// <summary>
        /// Upper 16 bits of the last product, read back with ope_gmulhi.
        /// </summary>
        public UInt16 m_mulHigh;
        public UInt16 m_storeOffset;
        public bool m_t;
        public bool m_v;
        public bool m_stored_t;
        public bool m_stored_v;
        public bool m_i;
        public UInt16 m_irq_start_vector;
        /// <summary>
        /// State of the step-wise unsigned divider: udivinit clears quotient and rest and sets the
        /// bit counter, and each udivstep handles one dividend bit.
        /// </summary>
        public UInt32 udiv_qoutient;
        public UInt32 udiv_rest;
        public UInt32 udiv_divident;
        public UInt32 udiv_divisor;
        public UInt32 udiv_counter;

        public bool m_enableCache = false;

        public bool enableRuntimeCheck { get { return m_runtimeCheck; } set { m_runtimeCheck = value; } }
        bool m_runtimeCheck = true;

        public UInt64 m_irqCount = 0;

        /// <summary>
        /// Chooses which item a setssr register 7 write reaches through m_emulator_special.setData;
        /// it is set by setssr register 3.
        /// </summary>
        UInt16 m_emulatorSpecialSelect;
        emulator_special m_emulator_special;

        ucore m_ucore;

        s4_out_s5_in m_out = new s4_out_s5_in();

        public s4_execute(IPrint iprint)
        {
            m_emulator_special = new emulator_special(iprint);
            m_l2d = new l2d(iprint);

            m_iprint = iprint;
            // Puts every register and flag into its start value before the first process call.
            reset();
        }

        public void reset()
        {
            m_pc = m_stored_pc = 0;
            // Interrupts enter at 0x10 until setssr register 2 changes the vector; the runtime
            // check warns whenever SP ends a step above its start value 0x8000.
            m_irq_start_vector = 0x10;
            m_sp = 0x8000;

            m_stored_t = m_t = m_stored_v = m_v = false;
            m_i = false;
            m_mulHigh = 0;
            m_irqCount = 0;
            m_storeOffset = 0;

            udiv_qoutient = 0x0;
            udiv_rest = 0x0;
            udiv_divident = 0x0;
            udiv_divisor = 0x0;
            udiv_counter = 0x0;

            // Dropping queued external words stops a leftover value from reaching the first
            // ope_eld after reset.
            m_extLoadQueue.Clear();
            m_emulator_special.reset();
        }

        public s4_out_s5_in dataOut
        {
            get { return m_out; }
        }



        /// <summary>
        /// The ucore is kept so an accepted interrupt can be acknowledged through setIrq(false);
        /// dump tells the caller that ope_dump was executed.
        /// </summary>
        public void process(ucore ucore, s3_out_s4_in din, out s4_out_s5_in dout,ext_bus extBus, out bool dump)
		{
            dump = false;

            m_ucore = ucore;

			// The result register's write enable and index come unchanged from stage 3; this stage
			// decides only the value in alu_data_c.
			dout = m_out;

			dout.opcode = din.opcode;

			dout.debug_pc = din.debug_pc;

            dout.alu_rc_we = din.reg_rc_we;
			dout.alu_rc = din.reg_rc;
			
			// Memory write stays off unless a store or push case turns it on; mem_data defaults to
			// the first operand.
			dout.mem_we = false;
			dout.mem_data = din.reg_data_a;
			
			switch (din.opcode)
			{
			case opcode_t.ope_dump:    
                dump = true; 
                break;

			case opcode_t.ope_movei:    
                dout.alu_data_c = din.reg_data_a; 
                break;

            case opcode_t.ope_moveih:
                // The low byte of reg_data_a becomes the high byte and the low byte of reg_data_b
                // the low byte: a=0x12, b=0x34 gives 0x1234.
                dout.alu_data_c = (ushort)((din.reg_data_a & 0xff) << 8 | (din.reg_data_b & 0xff));
                break;

			case opcode_t.ope_addi:     
            case opcode_t.ope_add:      
            case opcode_t.ope_addqi:    
                // The operand order is reg_data_b then reg_data_a. T receives the carry out and V
                // the signed overflow. The t-variants feed the current T in as carry so wider
                // additions can be chained.
                dout.alu_data_c = add(din.reg_data_b, din.reg_data_a, false, out m_t, out m_v); 
                break;

			case opcode_t.ope_addtqi:   
            case opcode_t.ope_addt:     
                dout.alu_data_c = add(din.reg_data_b, din.reg_data_a, m_t, out m_t, out m_v); 
                break;

			case opcode_t.ope_subi:     
            case opcode_t.ope_sub:      
            case opcode_t.ope_subqi:    
                // With cin true, sub computes b - a exactly, and T ends true when no borrow
                // occurred. In the t-variants a clear T subtracts one more, passing on the borrow
                // from a lower word.
                dout.alu_data_c = sub(din.reg_data_b, din.reg_data_a, true, out m_t, out m_v); 
                break;

			case opcode_t.ope_subtqi:   
            case opcode_t.ope_subt:     
                dout.alu_data_c = sub(din.reg_data_b, din.reg_data_a, m_t, out m_t, out m_v); 
                break;

			case opcode_t.ope_neg:      
                // Two's complement negate: 0x0001 becomes 0xFFFF. The -ts forms apply their
                // operation only when T is set and otherwise pass the source through unchanged.
                dout.alu_data_c = (ushort)(-(short)din.reg_data_a); 
                break;

			case opcode_t.ope_negts:    
                dout.alu_data_c = m_t ? (ushort)(-(short)din.reg_data_a) : din.reg_data_a; 
                break;

			case opcode_t.ope_lsri:     
            case opcode_t.ope_lsr:      
            case opcode_t.ope_lsrqi:    
                // The shift count uses only the low four bits, so a count of 16 shifts by 0.
                dout.alu_data_c = (ushort)(din.reg_data_b >> (din.reg_data_a & 0x0f)); 
                break;

			case opcode_t.ope_lsrts:    
                dout.alu_data_c = m_t ? (ushort)(din.reg_data_b >> (din.reg_data_a & 0x0f)) : din.reg_data_b; 
                break;

			case opcode_t.ope_asri:     
            case opcode_t.ope_asr:      
            case opcode_t.ope_asrqi:    
                // The cast to short makes the shift arithmetic: 0x8000 shifted by 1 gives 0xC000.
                dout.alu_data_c = (ushort)(((short)din.reg_data_b) >> (din.reg_data_a & 0x0f)); 
                break;

			case opcode_t.ope_asrts:    
                dout.alu_data_c = m_t ? (ushort)(((short)din.reg_data_b) >> (din.reg_data_a & 0x0f)) : din.reg_data_b; 
                break;

			case opcode_t.ope_muli:     
            case opcode_t.ope_mul:      
            case opcode_t.ope_mulqi:    
                // Full 32-bit unsigned product: 0x1234 * 0x0100 = 0x123400 gives result 0x3400 and
                // m_mulHigh 0x0012.
                uint mulres = (uint)din.reg_data_b * (uint)din.reg_data_a;
                dout.alu_data_c = (ushort)mulres;
                m_mulHigh = (ushort)((mulres >> 16)); 
                break;

			case opcode_t.ope_muls:     
                // Signed product: -2 * 3 = -6 gives low word 0xFFFA and high word 0xFFFF.
                int bb = (short)din.reg_data_b;
                int aa = (short)din.reg_data_a;
                int mulsres = bb * aa;
                dout.alu_data_c = (ushort)mulsres;
                m_mulHigh = (ushort)((mulsres >> 16)); 
                break;

			case opcode_t.ope_mults:    
                if(m_t) 
                {
                    uint multsres = (uint)din.reg_data_b * (uint)din.reg_data_a;
                    dout.alu_data_c = (ushort)multsres;
                    m_mulHigh = (ushort)((multsres >> 16)); 
                }
                else { dout.alu_data_c = din.reg_data_b; } 
                break;

			case opcode_t.ope_mulsts:   
                if(m_t) 
                { 
                    int res = (short)din.reg_data_b * (short)din.reg_data_a;
                    dout.alu_data_c = (ushort)res;
                     m_mulHigh =(ushort)((res >> 16));

                }
                else { dout.alu_data_c = din.reg_data_b; }
                break;

			case opcode_t.ope_gmulhi:   dout.alu_data_c = m_mulHigh; break;

			// Comparisons change only T and produce no register value. b is compared against a, so
			// cmplo sets T when b < a unsigned and cmplos does the same signed, where 0xFFFF
			// counts as -1.
			case opcode_t.ope_cmpeqi:   
            case opcode_t.ope_cmpeq:    
                if(din.reg_data_b == din.reg_data_a) { m_t = true; }
                else { m_t = false; }

                break;

			case opcode_t.ope_cmploi:   
            case opcode_t.ope_cmplo:    

				if(din.reg_data_b  < din.reg_data_a) { m_t = true; }
                else { m_t = false; }
				
                break;

			case opcode_t.ope_cmplosi:  
            case opcode_t.ope_cmplos:

				if((short)din.reg_data_b < (short)din.reg_data_a) { m_t = true; }
                else { m_t = false; }

                break;

			case opcode_t.ope_cmple:
				if(din.reg_data_b <= din.reg_data_a) { m_t = true; }
                else { m_t = false; }
				break;

			case opcode_t.ope_cmples:
                if ((short)din.reg_data_b <= (short)din.reg_data_a) { m_t = true; }
                else { m_t = false; }
				break;

			case opcode_t.ope_gpci:     
                // m_pc still holds this instruction's own address here, so the result is an offset
                // from it.
                dout.alu_data_c = (ushort)(m_pc + din.reg_data_a); 
                break;

			case opcode_t.ope_extri:    
                // T gets bit reg_data_a of reg_data_b. Unlike the shifts above, the count is not
                // masked to four bits; C# itself uses only the low five bits of an int shift
                // count.
                m_t = ((din.reg_data_b >> din.reg_data_a) & 1) == 1; 
                break;

			case opcode_t.ope_movets:   
                // A set T selects reg_data_b and a clear T selects reg_data_a.
                dout.alu_data_c = m_t ? din.reg_data_b : din.reg_data_a; 
                break;

			case opcode_t.ope_and:      
                dout.alu_data_c = (ushort)(din.reg_data_b & din.reg_data_a); 
                break;

			case opcode_t.ope_or:       
                dout.alu_data_c = (ushort)(din.reg_data_b | din.reg_data_a); 
                break;

			case opcode_t.ope_xor:      
                dout.alu_data_c = (ushort)(din.reg_data_b ^ din.reg_data_a); 
                break;

			case opcode_t.ope_bic:      
                dout.alu_data_c = (ushort)(din.reg_data_b & ~din.reg_data_a); 
                break;

			case opcode_t.ope_andts:    
                dout.alu_data_c = m_t ? (ushort)(din.reg_data_b & din.reg_data_a) : din.reg_data_b; 
                break;

			case opcode_t.ope_orts:     
                if(m_t) { dout.alu_data_c = (ushort)(din.reg_data_b | din.reg_data_a); }
                else { dout.alu_data_c = din.reg_data_b; }

                break;

			case opcode_t.ope_xorts:    
                dout.alu_data_c = m_t ? (ushort)(din.reg_data_b ^ din.reg_data_a) : din.reg_data_b; 
                break;

			case opcode_t.ope_bicts:    
                dout.alu_data_c = m_t ? (ushort)(din.reg_data_b & ~din.reg_data_a) : din.reg_data_b;
                break;

			case opcode_t.ope_swptc:    
                // The bytes are swapped only when T is clear, so 0x1234 becomes 0x3412; with T set
                // the value passes through unchanged.
                if(!m_t) { dout.alu_data_c = (ushort)((din.reg_data_a << 8) | (din.reg_data_a >> 8)); }
                else { dout.alu_data_c = din.reg_data_a; }

                break;

			case opcode_t.ope_swp:      
                dout.alu_data_c = (ushort)((din.reg_data_a << 8) | (din.reg_data_a >> 8)); 
                break;

			case opcode_t.ope_tnt:      
                m_t = !m_t; 
                break;

			case opcode_t.ope_vtt:      
                m_t = m_v; 
                break;

			case opcode_t.ope_ld_pop:   
                // mem_q carries the data returned for an earlier read request such as ope_rqpop.
                dout.alu_data_c = din.mem_q; 
                break;

            // The offset set here is added to the base address by every later ope_stwo until it is
            // changed.
            case opcode_t.ope_ssto:
                m_storeOffset = din.reg_data_a;
                break;

			case opcode_t.ope_st:
				dout.mem_data = din.reg_data_a;
				dout.mem_address = din.reg_data_b;
				dout.mem_we = true;
				break;

            case opcode_t.ope_stinc:
                dout.mem_data = din.reg_data_a;
                dout.mem_address = din.reg_data_b;
                dout.mem_we = true;
                // Writes reg_data_a at address reg_data_b and returns the address plus one, so a
                // pointer register advances.
                dout.alu_data_c = (ushort)(din.reg_data_b + 1);
                break;

            case opcode_t.ope_stwo:
                dout.mem_data = din.reg_data_a;
                dout.mem_address = (ushort)(din.reg_data_b+m_storeOffset);
                dout.mem_we = true;
                break;

			case opcode_t.ope_extb:
				// Sign-extends the low byte: 0x0080 becomes 0xFF80, and 0x007F stays 0x007F.
				if(extr(din.reg_data_a,7) == 1) { dout.alu_data_c = (UInt16)(0xff00 | (din.reg_data_a & 0xff)); }
				else { dout.alu_data_c = (UInt16)((din.reg_data_a & 0xff)); }
				break;

			// Finds the highest set bit, scanning from bit 15 down. 0x0012 gives 4 with T set; an
			// input of zero gives 16 with T clear.
			case opcode_t.ope_bffo:
				m_t = false;

				dout.alu_data_c = 16;

				for(int i = 15; i >= 0; i--)
				{
					if(extr(din.reg_data_a, i) == 1)
					{
						dout.alu_data_c = (UInt16)(i);
						m_t = true;
						break;
					}
				}
				break;

			case opcode_t.ope_bset:     
                // The bit index uses only the low four bits of reg_data_a.
                dout.alu_data_c = (UInt16)(din.reg_data_b | (1 << (din.reg_data_a & 0x0f)));
                break;

			case opcode_t.ope_bclr:     
                dout.alu_data_c = (UInt16)(din.reg_data_b & ~(1 << (din.reg_data_a & 0x0f))); 
                break;

			// other instruction
			case opcode_t.ope_push:
				// SP is decremented before the address is taken, so the pushed word lands at the
				// new SP.
				dout.mem_data = din.reg_data_b;
                m_sp -= 1;
				dout.mem_address = m_sp;
                dout.mem_we = true;
				break;

            case opcode_t.ope_rqldi:    
            case opcode_t.ope_rqld:     
                {
                    bool unusedFlag;
                    // The address is b + a with carry and overflow thrown away, so T and V keep
                    // their values.
                    dout.mem_address = add(din.reg_data_b, din.reg_data_a, false, out unusedFlag, out unusedFlag); 
                }
                break;

			case opcode_t.ope_rqpop:
                // Requests the word at SP and then increments SP; the data arrives later as mem_q.
                dout.mem_address = m_sp;
                m_sp += 1;
				break;

			case opcode_t.ope_poparqp:
				// Takes the word requested earlier as the result and requests the next stack word
				// in the same step.
				dout.alu_data_c = din.mem_q;
                dout.mem_address = m_sp;
                m_sp += 1;
				break;

			case opcode_t.ope_rti:
                // Restores the flags saved when the interrupt was taken; the jump logic below
                // returns to m_stored_pc.
                m_t = m_stored_t;
                m_v = m_stored_v;
				break;

			case opcode_t.ope_cli:
                m_i = false;
				break;

			case opcode_t.ope_sei:
                m_i = true;
				break;

			case opcode_t.ope_getssr:
                // Only the low three bits choose the special register. Register 0 packs stored V
                // in bit 6, din.irq in bit 2, stored T in bit 1 and the interrupt enable in bit 0,
                // so stored T with enable set reads 0x0003. Registers 4, 5 and 7 throw.
                switch (din.reg_data_a & 0x7) // reg
                {
                    case 0: dout.alu_data_c = (ushort)(((m_stored_v ? 0x40 : 0x000) | (din.irq ? 0x04 : 0x00) | (m_stored_t ? 0x02 : 0x00) | (m_i ? 0x01 : 0x00))); break;
                    case 1: dout.alu_data_c = m_stored_pc; break;
                    case 2: dout.alu_data_c = m_irq_start_vector; break;
                    case 3: dout.alu_data_c = 0; break;

                    case 6:
                        // Reads through m_l2d with the current selectors; the value comes back in
                        // l2d_outdata.
                        m_l2d.step(false, l2d_wsel, din.reg_data_b, l2d_rsel, out l2d_outdata, false);
                        dout.alu_data_c = l2d_outdata;
                        break;

                    default: throw new Exception("ope_getssr read from unknown special register");
                }
				break;

			case opcode_t.ope_setssr:
				switch(din.reg_data_a & 0x7) // reg address
				{
					// Only bit 0 of the value sets the interrupt enable.
					case 0: m_i = (din.reg_data_b & 1) == 1; break;
					case 1: m_stored_pc = din.reg_data_b; break;
					case 2: m_irq_start_vector = din.reg_data_b; break;
					case 3: m_emulatorSpecialSelect = din.reg_data_b; break;

					case 4: l2d_rsel = din.reg_data_b; break;
					case 5: l2d_wsel = din.reg_data_b; break;
					// Register 6 writes the value through m_l2d, so registers 4 and 5 must be set
					// first to select the target.
					case 6: m_l2d.step(true, l2d_wsel, din.reg_data_b, l2d_rsel, out l2d_outdata, false); break;

					// Register 7 passes the value on to the item chosen earlier through register
					// 3.
					case 7: m_emulator_special.setData(m_emulatorSpecialSelect, din.reg_data_b); break;

					default: throw new Exception("ope_setssr write to unknown special register");
				}
				break;
			
			
			// ----------------
			// external memory access
			// ----------------
            case opcode_t.ope_espage:
                // reg_data_b forms bits 31..16 and reg_data_a bits 15..0: 0x0001 and 0x2000 give
                // 0x00012000.
                m_espage = (uint)(din.reg_data_b << 16 | din.reg_data_a);
                break;

            case opcode_t.ope_epushsadrl:
                // These push the low and the high half of m_espage in the same way as ope_push.
                // Saving the page takes two pushes, and the epop cases rebuild each half from
                // mem_q.
                dout.mem_data = (UInt16)m_espage;
                m_sp -= 1;
                dout.mem_address = m_sp;
                dout.mem_we = true;
                break;
            case opcode_t.ope_epushsadrh:
                dout.mem_data = (UInt16)(m_espage >> 16);
                m_sp -= 1;
                dout.mem_address = m_sp;
                dout.mem_we = true;
                break;
            case opcode_t.ope_epopsadrl:
                m_espage = (m_espage & 0xffff0000) | din.mem_q;
                break;
            case opcode_t.ope_epopsadrh:
                m_espage = (m_espage & 0x0000ffff) | (uint)din.mem_q << 16;
                break;

            case opcode_t.ope_est:
                // Writes reg_data_b to m_espage plus reg_data_a through externalBusWrite, which
                // checks the read-only ranges first.
                externalBusWrite(extBus, m_espage + din.reg_data_a, din.reg_data_b);
                break;

            case opcode_t.ope_edrqldi:
                {
                    // The high half comes from reg_data_b and the low half from reg_data_a plus
                    // the immediate, independent of m_espage. The word is read now and queued for
                    // ope_eld.
                    uint addr = (uint)din.reg_data_b << 16 | ((uint)din.reg_data_a + (uint)din.simm);
                    UInt16 data;
                    extBus.read(addr, out data);
                    m_extLoadQueue.Enqueue(data);
                }
                break;

            case opcode_t.ope_erqldi:
            case opcode_t.ope_erqld:
                {
                    UInt32 addr = m_espage + din.reg_data_a;
                    UInt16 data;
                    extBus.read(addr, out data);
                    m_extLoadQueue.Enqueue(data);
                    break;
                }

            case opcode_t.ope_erqldb:
                {
                    // The byte offset is halved to a word offset: offset 5 reads word m_espage +
                    // 2, and the whole word is queued.
                    UInt32 addr = m_espage + ((uint)din.reg_data_a >> 1);
                    UInt16 data;
                    extBus.read(addr, out data);
                    m_extLoadQueue.Enqueue(data); 
                    break;
                }

            case opcode_t.ope_eld:
                // With an empty queue nothing is dequeued, and this case leaves alu_data_c
                // unassigned.
                if (m_extLoadQueue.Count != 0)
                    dout.alu_data_c = m_extLoadQueue.Dequeue();
                break;

            case opcode_t.ope_estts:
                // The store happens only when T is set.
                if (m_t)
                {
                    UInt32 addr = m_espage + din.reg_data_a;
                    ushort data = din.reg_data_b;
                    externalBusWrite(extBus, addr, data);
                }
                break;


            case opcode_t.ope_getsp:
                // Returns SP plus an offset, so stacked words can be addressed relative to SP.
                dout.alu_data_c = (ushort)(m_sp + din.reg_data_a);
                break;

            case opcode_t.ope_setsp:
                m_sp = din.reg_data_a;
                break;

			// ----------------
			// special hardware helpers
			// ----------------
            case opcode_t.ope_udivinit:
            {
                udiv_qoutient = 0;
                udiv_rest = 0;
                // reg_data_a is the index of the first dividend bit to process; each step lowers
                // it by one.
                udiv_counter = din.reg_data_a;
                break;
            }

            case opcode_t.ope_udivgq:   dout.alu_data_c = (UInt16)(udiv_qoutient); break;
            case opcode_t.ope_udivgr:   dout.alu_data_c = (UInt16)(udiv_rest); break;

            case opcode_t.ope_udivgqh:  dout.alu_data_c = (UInt16)(udiv_qoutient >> 16); break;
            case opcode_t.ope_udivgrh:  dout.alu_data_c = (UInt16)(udiv_rest >> 16); break;

            case opcode_t.ope_udivsdd:  udiv_divident = din.reg_data_a; break;
            case opcode_t.ope_udivsdv:  udiv_divisor = din.reg_data_a; break;

            // The h-variants replace only the high half, while udivsdd and udivsdv overwrite the
            // whole 32-bit value. The low half must therefore be set before the high half.
            case opcode_t.ope_udivsddh: udiv_divident = (UInt32)din.reg_data_a << 16 | (udiv_divident & 0xffff); break;
            case opcode_t.ope_udivsdvh: udiv_divisor = (UInt32)din.reg_data_a << 16 | (udiv_divisor & 0xffff); break;

            // One restoring-division step: shift the rest left, bring in the dividend bit that
            // extr returns for udiv_counter, subtract the divisor when it fits and set that
            // quotient bit. For 7 / 2 starting at counter 2, three steps leave quotient 3 and rest
            // 1.
            case opcode_t.ope_udivstep:
            {
                UInt32 rst = udiv_rest;

                rst = (rst << 1) | extr(udiv_divident, (int)udiv_counter);

                if (rst >= udiv_divisor)
                {
                    rst = rst - udiv_divisor;
                    udiv_qoutient |= (UInt32)1 << (int)udiv_counter;
                }
                udiv_rest = rst;

                udiv_counter -= 1;
                break; 
            }


			// Throws so the caller stops on an opcode with no defined behaviour.
			case opcode_t.ope_illegal:  throw new Exception("illegal instruction");


			case opcode_t.ope_exl2den: m_l2d.step(false, l2d_wsel, din.reg_data_b, l2d_rsel, out l2d_outdata,true); break;
            case opcode_t.ope_exl2denerqld: 
               {
                   // The value returned by step is used as the external address, and the word read
                   // is queued for ope_eld as with erqld. ope_exl2derqld differs only in passing
                   // false as the last argument.
                   UInt32 addr = m_l2d.step(false, l2d_wsel, din.reg_data_b, l2d_rsel, out l2d_outdata, true);
                   UInt16 data;
                   extBus.read(addr, out data);
                   m_extLoadQueue.Enqueue(data);
                }
               break;

            case opcode_t.ope_exl2derqld:
                {
                    UInt32 addr = m_l2d.step(false, l2d_wsel, din.reg_data_b, l2d_rsel, out l2d_outdata, false);
                    UInt16 data;
                    extBus.read(addr, out data);
                    m_extLoadQueue.Enqueue(data);
                }
                break;

            case opcode_t.ope_dexti: break; // not implemented

			}
			
			
            // -------
            // jump logic
            // -------
            ushort jumpto = (ushort)(m_pc + 1);
			
			// Unless a case below changes it, the next address is m_pc + 1.
			switch(din.opcode)
			{
				// jmpi jumps to the sum of both operands; jmpts and jmptc jump to reg_data_a
				// itself when T is set or clear.
				case opcode_t.ope_jmpi: jumpto = (ushort)(din.reg_data_b + din.reg_data_a); break;
				case opcode_t.ope_jmpts: if(m_t){ jumpto = din.reg_data_a;} break;
				case opcode_t.ope_jmptc: if(!m_t){ jumpto = din.reg_data_a;} break;
				// Shifting left 20 and then arithmetically right 20 sign-extends the low 12 bits:
				// 0xFFF gives m_pc - 1 and 0x7FF gives m_pc + 2047. The offset is counted from
				// this instruction, not the next one.
				case opcode_t.ope_br: jumpto = (ushort)(((din.reg_data_a <<  20) >> 20) + m_pc);  break;
				case opcode_t.ope_brts: if(m_t) { jumpto = (ushort)(((din.reg_data_a <<  20) >> 20) + m_pc); } break;
				case opcode_t.ope_brtc: if(!m_t) { jumpto = (ushort)(((din.reg_data_a <<  20) >> 20) + m_pc); } break;
				case opcode_t.ope_rti: jumpto = m_stored_pc; break;
				case opcode_t.ope_rqpop: break;
				case opcode_t.ope_cli: break;
				case opcode_t.ope_sei: break;
			}
			
			// An interrupt is accepted only on these jump and branch opcodes, and only when it is
			// enabled and din.irq is set.
			switch(din.opcode)
			{
				case opcode_t.ope_jmpi:
				case opcode_t.ope_br:
				case opcode_t.ope_brts:
				case opcode_t.ope_brtc:
				case opcode_t.ope_rti:
				case opcode_t.ope_jmpts:
				case opcode_t.ope_jmptc:

					if(m_i && din.irq)
					{
						m_ucore.setIrq(false);

                        // Words still queued would be dequeued by the handler's eld instead of the
                        // interrupted code's, which is why a non-empty queue is reported.
                        if (m_runtimeCheck && m_extLoadQueue.Count > 0)
                        {
                            print(String.Format("Critical runtime warning at pc ${0:X4}! Loadqueue count is {1} (>0) at current take interrupt! So every erqld.. to eld will have instable data!\n", m_pc, m_extLoadQueue.Count));
                        }

						// The computed target, whether the jump is taken or not, becomes the
						// return address; T and V are saved and execution continues at the vector.
						m_stored_pc = jumpto;
						m_stored_t = m_t;
						m_stored_v = m_v;
						jumpto = m_irq_start_vector;

                        m_irqCount++;
					}
					break;
					
				case opcode_t.ope_rqpop: break;
				case opcode_t.ope_cli: break;
				case opcode_t.ope_sei: break;
			}


            // SP above 0x8000 means there have been more pops than pushes since the reset
            // position.
            if (m_runtimeCheck && m_sp > 0x8000)
            {
                print(String.Format("Critical runtime warning at pc ${0:X4}! Stack pointer is too high {1:X4}!\n", m_pc, m_sp));
            }


			m_pc = jumpto;
			// The chosen next address is handed on to the following stage.
			dout.pc = m_pc;
		}

        /// <summary>
        /// Adds in 32 bits so bit 16 becomes the carry: 0x7FFF + 1 gives 0x8000 with V set and no
        /// carry, and 0xFFFF + 1 gives 0 with carry set.
        /// </summary>
        UInt16 add(UInt16 a, UInt16 b, bool cin, out bool cout, out bool vtt)
		{
            UInt32 c = (UInt32)(a + b + (cin ? 1 : 0));
            
            cout = c > 0xffff;
            // Overflow: both operands have one sign and the sum has the other.
            long v = (~(a ^ b) & (a ^ c) & 0x8000);
            vtt = !(v == 0);
			return (UInt16)(c); 			
		}
		
        UInt16 sub(UInt16 a, UInt16 b, bool cin, out bool cout, out bool vtt)
		{
            // Computes a - b - 1 + cin, so cin true gives a - b. A negative int wraps to a large
            // UInt32 and makes cout false: 3 - 5 gives 0xFFFE with cout false, and 5 - 3 gives 2
            // with cout true.
            UInt32 c = (UInt32)(a - b + (cin ? 1 : 0) - 1);

            cout = c <= 0xffff;
            // Overflow: the operands differ in sign and the difference differs from a.
            long v = ((a ^ b) & (a ^ c) & 0x8000);
            vtt = !(v == 0);
			return (UInt16) (c);
		}


        /// <summary>
        /// Prints one warning for each read-only range that contains the address, with both ends
        /// inclusive, but performs the write anyway.
        /// </summary>
        void externalBusWrite(ext_bus extBus, uint address, ushort data)
        {
            if (m_runtimeCheck)
            {
                foreach (var check in m_emulator_special.m_readOnlyMap)
                {
                    if (address >= check.Key && address <= check.Value)
                    {
                        print(String.Format("Critical runtime warning at pc ${0:X4}! Access ${1:X4} in read only configurated space ${2:X4}:${3:X4}!\n", m_pc, address, check.Key, check.Value));
                    }

                }
            }
            extBus.write(address, data);
        }

        /// <summary>
        /// print and dprint forward to the IPrint given to the constructor.
        /// </summary>
        public void print(String txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(String txt)
        {
            m_iprint.dprint(txt);
        }
    }
}
