/*
 * Emulates a memory-mapped control register block. write and read decode the low seven address
 * bits and route 16-bit values to board LEDs and hex digits, two timers, the video controller, the
 * keyboard, a UART-style port, the audio DAC FIFO and the hcore message interface. Wide values are
 * staged in halves and applied by a separate commit register, so the order of register writes
 * matters. step, called once per clock, advances the timers and audio, then raises the ucore
 * interrupt when a source enabled by the mask is active.
 */
using System;
using System.Linq;
using xcore_tools;
using xcore_tools.Common;
using ucore_emulator.core.components.memory.ctrl;
using static ucore_emulator.core.stages_hcore.s4_execute;
using ucore_emulator.core.components.video;

namespace ucore_emulator.core.components.memory
{
    /// <summary>
    /// Register file shared by the ucore (through read/write) and the clock loop (through step and
    /// irqCurrent).
    /// </summary>
    public class CtrlMemory : bitExtraction, IMemIO, IClocked, IPrint
    {
        public Audio audio
        {
            get { return m_audio; }
        }
        ////////////////////////////////////////
        // private class members
        private BoardCtrl m_bctrl;
        private Timer32 m_timer1;
        private Timer32 m_timer2;
        private ucore m_ucore;
        private hcore[] m_hcores;
        private emulator m_emulator;
        private VideoComponent m_video;
        private IPrint m_iPrint;

        /// <summary>
        /// ANDed with irqCurrent in step; a zero mask never raises the ucore interrupt.
        /// </summary>
        private UInt16 m_irq_msk;//   0x0108  | R/W |
        /// <summary>
        /// Sticky pending bits: step only ORs bits in, and only a write to register 0x9 or reset
        /// clears them.
        /// </summary>
        private UInt16 m_irq_memory;//0x0109 | R   |
        //VGA controller registors
        private UInt32 lc_add_store;
        /// <summary>
        /// Staged values that reach the video component only when register 0x2a is written.
        /// </summary>
        private UInt32 MEM_STARTADR_store;
        private UInt32 MEM_LINEOFFSET_store;
        private UInt16 MEM_MODE_store;

        // I2C controler (but they are only UART FIFOs)
        private I2C m_i2cPortA;
        /// <summary>
        /// Only port B receives FIFO writes (register 0x33); port A is only traced.
        /// </summary>
        private I2C m_i2cPortB;
        /// <summary>
        /// DAC halves are held here until a write to 0x38 packs them into one FIFO word.
        /// </summary>
        private UInt16 m_UcAudioDACLeftHighValue;
        private UInt16 m_UcAudioDACLeftLowValue;
        private UInt16 m_UcAudioDACRightHighValue;
        private UInt16 m_UcAudioDACRightLowValue;
        private Audio m_audio;

        /// <summary>
        /// Reported to software through register 0x1 as 1 or 0.
        /// </summary>
        private Boolean m_identifyAsEmulator = true;
        private Boolean m_hcoreReset = true;

        public CtrlMemory(BoardCtrl bctrl, VideoComponent video, IPrint iprint, emulator emulator)
        {
            m_emulator = emulator;
            m_iPrint = iprint;

            m_timer1 = new Timer32();
            m_timer2 = new Timer32();
            m_video = video;

            m_bctrl = bctrl;
            m_ucore = null;
            m_irq_msk = 0;
            m_irq_memory = 0;

            m_i2cPortA = new I2C(iprint);
            m_i2cPortB = new I2C(iprint);
            m_audio = new Audio(iprint);

            // Sets the staged video registers to their defaults; timers, audio and I2C start from
            // their own constructors.
            reset();
        }

        public int size
        {
            get { return 64; }
        }

        public Boolean identifyAsEmulator
        {
            get { return m_identifyAsEmulator; }
            set { m_identifyAsEmulator = value; }
        }

        public UInt16 irqMsk
        {
            get { return m_irq_msk; }
        }

        public UInt16 irqMemory
        {
            get { return m_irq_memory; }
        }

        /// <summary>
        /// Index 0 is timer 1 and index 1 is timer 2; any other index returns null.
        /// </summary>
        public Timer32 timer(int i)
        {
            switch (i)
            {
                case 0: return m_timer1;
                case 1: return m_timer2;
                default: return null;
            }
        }



        public void setUCore(ucore iucore)
        {
            m_ucore = iucore;
        }

        internal void setHCores(hcore[] hcores)
        {
            m_hcores = hcores;
        }

        const uint mc_testUctrlFifoMax = 3;
        public void write(UInt32 adr, UInt16 value)
        {
            // Only bits 6..0 are decoded, so address 0x0108 selects case 0x8 and any two addresses
            // differing above bit 6 hit the same register.
            switch (adr & 0x7f)
            {
                // Bits 8..0 drive the green LEDs and bits 10..9 the two red LEDs; e.g. 0x0601
                // lights green LED 0 and both red LEDs.
                case 0x0: m_bctrl.set_gled(value, 0x1ff); m_bctrl.set_rled((uint)(value >> 9), 0x3); break;
                case 0x1: m_bctrl.set_rled(value, 0xffff); break;
                // Each register feeds two hex digits: the even digit gets the whole value, the odd
                // digit gets the value shifted right by 8.
                case 0x2: m_bctrl.set_hex(0, value); m_bctrl.set_hex(1, (uint)(value >> 8)); break;
                case 0x3: m_bctrl.set_hex(2, value); m_bctrl.set_hex(3, (uint)(value >> 8)); break;
                case 0x4: m_bctrl.set_hex(4, value); m_bctrl.set_hex(5, (uint)(value >> 8)); break;
                case 0x5: m_bctrl.set_hex(6, value); m_bctrl.set_hex(7, (uint)(value >> 8)); break;
                // ctrl registers on 0x0108 to 0x010f
                case 0x8:  m_irq_msk = value; break;
                case 0x9:  m_irq_memory = value; break;
                // The timer 1 low half is only latched here; writing 0xb loads the high half and
                // then this held low half, so 0xa must be written before 0xb.
                case 0xa:  m_timer1_lowCount = value; break;
                case 0xb:  m_timer1.setHighCount(value);
                          m_timer1.setLowCount(m_timer1_lowCount); break;
                // Control bits: 0 start, 1 stop, 2 auto-reload. Bit 3 snapshots last_count, which
                // registers 0xa/0xb then read back.
                case 0xc:  m_timer1.setTimerStart(((value >> 0) & 1) != 0);
                          m_timer1.setTimerStop(((value >> 1) & 1) != 0);
                           m_timer1.setTimerAutoReload(((value >> 2) & 1) != 0);
                           if (((value >> 3) & 1)  != 0) m_timer1_stored_value = m_timer1.last_count;  break;
                case 0xd:  m_timer2_lowCount = value; break;
                case 0xe:  m_timer2.setHighCount(value);
                           m_timer2.setLowCount(m_timer2_lowCount); break;
                case 0xf:  m_timer2.setTimerStart(((value >> 0) & 1) != 0);
                           m_timer2.setTimerStop(((value >> 1) & 1) != 0);
                           m_timer2.setTimerAutoReload(((value >> 2) & 1) != 0);
                        if (((value >> 3) & 1) != 0) m_timer2_stored_value = m_timer2.last_count; 
                           break;
                // ctrl registers on 0x0110 to 0x011f
                case 0x10: m_video.enableVideo(((value >> 0) & 1) != 0); break;
                case 0x11: m_video.HSYNC = value; break;
                case 0x12: m_video.HSTART = value;  break;
                case 0x13: m_video.HMEMSTART = value; break;
                case 0x14: m_video.HSTOP = value; break;
                case 0x15: m_video.HTOTAL = value; break;
                case 0x16: m_video.VSYNC = value; break;
                case 0x17: m_video.VSTART = value; break;
                case 0x18: m_video.VSTOP = value; break;
                case 0x19: m_video.VTOTAL = value; break;
                // The line-compare address is assembled from two halves and reaches the video
                // component only when 0x1c is written.
                case 0x1a: lc_add_store = (lc_add_store & 0xffff0000) | value; break;//lc_add_low
                case 0x1b: lc_add_store = (lc_add_store & 0x0000ffff) | (uint)(value<<16); break;//lc_add_high
                case 0x1c: m_video.lc_add = lc_add_store; break;// lc_addres
                case 0x1d: m_video.lc_start = value; break;//lc_start
                // Only 11 bits are kept; e.g. 0xffff stores 0x7ff.
                case 0x1e: m_video.PVCOUNT = (UInt16)(value & 0x7ff); break;
                case 0x20: m_video.HLOADSTART = value; break;
                case 0x21: m_video.HLOADSTOP = value; break;
                case 0x22: m_video.VLOADSTART = value; break;
                case 0x23: m_video.VLOADSTOP = value; break;
                case 0x24: m_video.VLOADNEXT = value; break;
                case 0x25: MEM_STARTADR_store = (MEM_STARTADR_store & 0xffff0000) | value; break;//MEM_STARTADR
                case 0x26: MEM_STARTADR_store = (MEM_STARTADR_store & 0x0000ffff) | (uint)(value << 16); break;//MEM_STARTADR
                case 0x27: MEM_LINEOFFSET_store = (MEM_LINEOFFSET_store & 0xffff0000) | value; break;//MEM_OFFSET_LINE
                case 0x28: MEM_LINEOFFSET_store = (MEM_LINEOFFSET_store & 0x0000ffff) | (uint)(value << 16); break;//MEM_OFFSET_LINE
                case 0x29: MEM_MODE_store = value; break; //MEM_MODE
                // Applies the start address, line offset and mode together, so the video component
                // never sees a partly updated set.
                case 0x2a: m_video.MEM_STARTADR = MEM_STARTADR_store;//MEM_STARTADR
                           m_video.MEM_LINEOFFSET = MEM_LINEOFFSET_store;//MEM_OFFSET_LINE
                           m_video.MEM_MODE = MEM_MODE_store; break;//MEM_MODE
                // ctrl registers on 0x0130 to 0x013f
                // keyboard controller
                case 0x30: if (((value >> 8) & 1) != 0) { if (m_bctrl.scanCodeTranslator.hasData) m_bctrl.scanCodeTranslator.popScan();}
                          if (((value>>9)&1)!=0){
                              if (m_keyBoardSwitchToLedSet)
                              {
                                  m_bctrl.setKeyBoardStatus(BoardCtrl.keyBoardStatus.KS_SCROLL, ((value >> 0) & 1) != 0);
                                  m_bctrl.setKeyBoardStatus(BoardCtrl.keyBoardStatus.KS_NUM, ((value >> 1) & 1) != 0);
                                  m_bctrl.setKeyBoardStatus(BoardCtrl.keyBoardStatus.KS_CAPS, ((value >> 2) & 1) != 0);
                                  //retrun an acknowledge
                                  m_bctrl.scanCodeTranslator.addKey(0xFA);
                                  m_keyBoardSwitchToLedSet = false;
                              }
                              else
                              {
                                  if ((value & 0xFF) == 0xED) //set led request
                                  {
                                      m_keyBoardSwitchToLedSet = true;
                                      m_bctrl.scanCodeTranslator.addKey(0xFA);

                                  }
                                  else//unknwon command
                                  {
                                      //return an error - resend
                                      m_bctrl.scanCodeTranslator.addKey(0xFC);
                                  }
                              }

                              }
                            break;

                // I2C UART FIFOs
                case 0x32:
                    // Only traces the request; no FIFO state changes. E.g. 0x0301 prints " ADA1
                    // ACA0".
                    String message = "";
                    if (((value >> 8) & 1) != 0) // clear receiver FIFO of port A
                        message += " ADA" + ((value >> 0) & 1);
                    if (((value >> 9) & 1) != 0)  // clear transmitter FIFO of port A
                        message += " ACA" + ((value >> 1) & 1);
                    if(message!="")
                        print(message + "\n");
                    break;

                // A port B write happens only when bit 8 or 9 is set, passing bit 1 and bit 0 as
                // the two flags.
                case 0x33: if ( (((value >> 8) & 1) != 0) || (((value >> 9) & 1) != 0) )
                           m_i2cPortB.write(((value>>1)&1)!=0, ((value >> 0) & 1) != 0); break; // write UART FIFO of port B

                // I2C audio DAC (load and trigger)
                case 0x34: m_UcAudioDACLeftHighValue = value;   break;
                case 0x35: m_UcAudioDACLeftLowValue = value;    break;
                case 0x36: m_UcAudioDACRightHighValue = value;  break;
                case 0x37: m_UcAudioDACRightLowValue = value;   break;
                case 0x38:
                    {
                        // The left sample occupies bits 63..40: the high word fills 63..48 and the
                        // low word, placed at bit 40, is ORed in, so its upper byte overlaps
                        // 55..48. E.g. 0x1234 and 0x0056 give 0x123456. Right works the same way
                        // in 39..16. The written value supplies the command byte and enable bit
                        // that Audio.step decodes.
                        UInt64 dataWord = 0;
                        dataWord |= ((UInt64)m_UcAudioDACLeftHighValue) << 48;
                        dataWord |= ((UInt64)m_UcAudioDACLeftLowValue) << 40;
                        dataWord |= ((UInt64)m_UcAudioDACRightHighValue) << 24;
                        dataWord |= ((UInt64)m_UcAudioDACRightLowValue) << 16;
                        dataWord |= ((UInt64)value);
                        m_audio.pushDacFifo(dataWord);
                    }
                    break;

                // uctrl interface
                case (0x3c): 
                    // Registers 0x3c..0x3e only latch select, address and data; the write to 0x3f
                    // pushes all three as one ctrl_struct.
                    m_hcoreSel = value;
                    break;
                case (0x3d): 
                    m_hcoreAdr = value;
                    break;
                case (0x3e): 
                    m_hcoreData = value;
                    break;
                case (0x3f):
                    ctrl_struct ctrlStruct = new ctrl_struct(m_hcoreSel, m_hcoreAdr, m_hcoreData);
                    m_emulator.hcore_ctrl.push(ctrlStruct);
                    break;
                case (0x40):
                    // Send data (0x40/0x41) and the command word (0x42/0x43) are staged in halves
                    // before register 0x44 acts on them.
                    m_hcoreWrIoData = (m_hcoreWrIoData & 0xffff0000) | value;
                    break;
                case (0x41):
                    m_hcoreWrIoData = (m_hcoreWrIoData & 0x0000ffff) | ((uint)value << 16);
                    break;
                case (0x42):
                    m_hcoreWrCmdData = (m_hcoreWrCmdData & 0xffff0000) | value;
                    break;
                case (0x43):
                    m_hcoreWrCmdData = (m_hcoreWrCmdData & 0x0000ffff) | ((uint)value << 16);
                    break;


                case (0x44): 
                    // Bit 0 sends and bit 1 receives; if both are set, the send happens first.
                    if ((value & 1) != 0)
                    {
                        // The target id comes from command bits 30..23; only the data word travels
                        // to that hcore.
                        uint hcoreId = extr(m_hcoreWrCmdData, 30, 23);
                        if (hcoreId >= m_emulator.hcoreCount)
                            throw new Exception("uctrl: Error: send hcore data to an not existing hcore (" + hcoreId + ")!");
                        // send
                        ooFromUctrl o = new ooFromUctrl();
                        o.data = m_hcoreWrIoData;
                        m_hcores[hcoreId].s4_execute.pushFifoFromUctrl(o);
                    }
                    if ((value & 2) != 0)
                    {
                        // receive
                        hcore h = m_hcores[0];
                        // Replies are always taken from hcore 0's outgoing FIFO; software should
                        // poll read 0x44 bit 0 first.
                        if (h.s4_execute.hasFifoToUctrlData == false)
                            throw new Exception("uctrl: Error: request hcore data from empty fifo!");

                        ooToUctrl o = h.s4_execute.popFifoToUctrlData();

                        m_hcoreRdIoData = o.data;
                        // Repacks the reply: bit 31 doReturn, bits 30..23 id, bits 15..8 address,
                        // code ORed into the low bits. E.g. id 3, address 0x10, code 2 gives
                        // 0x01801002, or 0x81801002 with doReturn.
                        m_hcoreRdCmdData = 0;
                        m_hcoreRdCmdData |= (o.doReturn ? (uint)0x80000000 : 0);
                        m_hcoreRdCmdData |= (o.id & 0xff) << 23;
                        m_hcoreRdCmdData |= (o.address & 0xff) << 8;
                        m_hcoreRdCmdData |= (o.code);
                    }
                    break;


                default:
                    break;
            }
        }
        /// <summary>
        /// Set after command 0xED so that the next command byte is taken as LED states.
        /// </summary>
        private Boolean m_keyBoardSwitchToLedSet = false;
        
        private UInt16 m_timer1_lowCount = 0;//   0x010a  | R/W |
        private UInt16 m_timer2_lowCount = 0;//   0x010d  | R/W |

        /// <summary>
        /// Snapshots taken by control bit 3 of 0xc/0xf, not live counts.
        /// </summary>
        private uint m_timer1_stored_value = 0;
        private uint m_timer2_stored_value = 0;

        /// <summary>
        /// Selection, address and data latched by writes to 0x3c..0x3e.
        /// </summary>
        uint m_hcoreSel = 0;
        ushort m_hcoreAdr = 0;
        ushort m_hcoreData = 0;

        /// <summary>
        /// Last reply popped by write 0x44 bit 1, read back through 0x40..0x43.
        /// </summary>
        uint m_hcoreRdIoData = 0;
        uint m_hcoreRdCmdData = 0;

        uint m_hcoreWrIoData = 0;
        uint m_hcoreWrCmdData = 0;

        uint m_testUctrlFifoCount = 0;
        UInt64 m_uctrlRequest = 0;

        public UInt16 read(UInt32 adr)
        {
            UInt16 returnValue = 0;
            switch (adr & 0x7f)
            {
                case 0x0:
                    UInt32 sw;
                    m_bctrl.get_sw(out sw);
                    // Switch states are truncated to the low 16 bits.
                    returnValue = (UInt16)sw; break;
                case 0x1: returnValue = (UInt16)(m_identifyAsEmulator ? 1 : 0);
                    break;
                // ctrl registers on 0x0108 to 0x010f
                case 0x8: returnValue = m_irq_msk;
                    break;
                case 0x9: returnValue = m_irq_memory;
                    break;
                // Reads return the latched snapshot, so software must write control bit 3 first to
                // get a current value.
                case 0xa: returnValue = (UInt16)m_timer1_stored_value; break;
                case 0xb: returnValue = (UInt16)(m_timer1_stored_value >> 16); break;
                case 0xd: returnValue = (UInt16)m_timer2_stored_value; break;
                case 0xe: returnValue = (UInt16)(m_timer2_stored_value >> 16); break;
                case 0x10: returnValue = (UInt16)m_video.hcount; break;
                case 0x11: returnValue = (UInt16)m_video.vcount; break;
                case 0x12: returnValue = (m_video.pvcountHit?(UInt16)1:(UInt16)0); break;
                // keyboard controller
                case 0x30:
                    // The head scan code is only looked at, not removed; write 0x30 bit 8 pops it.
                    // Bit 8 flags data present, and bits 10..9 are always set.
                    returnValue = (UInt16)((m_bctrl.scanCodeTranslator.lookScan()) & 0xff);
                    returnValue |= (UInt16)((m_bctrl.scanCodeTranslator.hasData) ? 1 << 8 : 0);
                    returnValue |= 0x3 << 9;
                    break;

                // uctrl interface
                case 0x3c: returnValue = (UInt16)m_emulator.hcoreCount; break;
                case 0x3f: returnValue = (UInt16)(0); break;
                case 0x40: returnValue = (UInt16)m_hcoreRdIoData; break;
                case 0x41: returnValue = (UInt16)(m_hcoreRdIoData >> 16); break;
                case 0x42: returnValue = (UInt16)m_hcoreRdCmdData; break;
                case 0x43: returnValue = (UInt16)(m_hcoreRdCmdData >> 16); break;
                case 0x44:
                    // Bit 0 is set while hcore 0 has a reply waiting.
                    returnValue = 0;
                    // tell me, if you received data from the processor!
                    hcore hcore = m_hcores[0];
                    if (hcore.s4_execute.hasFifoToUctrlData)
                        returnValue |= 1;
                    break;

                default:
                    break;
            }

            return returnValue;
        }

        public void reset()
        {
            // Timers, keyboard, audio and the hcore latches are left untouched.
            m_irq_msk = 0;
            m_irq_memory = 0;
            m_uctrlRequest = 0;

            // Default staged video values, applied only by later writes to 0x1c and 0x2a.
            lc_add_store = 0x00400000;//lc_add_low
            MEM_LINEOFFSET_store = 0x00000000;//MEM_OFFSET_LINE
            MEM_MODE_store = 1;//MEM_MODE
            MEM_STARTADR_store = 0xf0000000;//MEM_STARTADR
        }

        #region IClocked Members
        public UInt16 irqCurrent
        {
            // Bit map: 0x1 timer 1 hit, 0x2 timer 2 hit, 0x4 DAC FIFO below 128 entries, 0x10
            // reply waiting at hcore 0. Recomputed on every read.
            get
            {
                UInt16 returnValue = 0;

                m_testUctrlFifoCount = 0;
                // uctrl, if new packet.
                if (m_hcores != null)
                {
                    Boolean uctrlDataReceived = m_hcores[0].s4_execute.hasFifoToUctrlData;
                    if (uctrlDataReceived)
                        m_uctrlRequest++;
                    returnValue |= (UInt16)(uctrlDataReceived ? 0x0010 : 0);
                }
                m_testUctrlFifoCount++;

                // audio DAC FIFO irq
                returnValue |= (UInt16)((m_audio.dacFifoIrq)?0x4:0);
                
                // timer2
                returnValue |= (UInt16)((m_timer2.timerHit) ? 0x2 : 0);

                // timer1
                returnValue |= (UInt16)((m_timer1.timerHit) ? 0x1 : 0);

                return returnValue;
            }
        }

        public void step()
        {
            // Timers and audio advance before the interrupt check, so the check sees this cycle's
            // state.
            m_timer1.step();
            m_timer2.step();
            m_audio.step();

            if (m_ucore != null)
            {
                // Records all current bits, not only the masked ones. E.g. current 0x3 with mask
                // 0x1 sets 0x3 in m_irq_memory. The ucore line is only ever raised here, never
                // lowered, and nothing is recorded until setUCore is called.
                if ((irqCurrent & m_irq_msk) != 0)
                {
                    m_irq_memory |= irqCurrent;
                    m_ucore.setIrq(true);
                }
            }
        }
        #endregion
        #region IPrint Members

        public void print(string txt)
        {
			// Output is dropped when no printer was given.
			if(m_iPrint != null)
            	m_iPrint.print(txt);
        }

		public void dprint(string txt)
        {
			if(m_iPrint != null)
            	m_iPrint.dprint(txt);
        }

        #endregion
    }
}
