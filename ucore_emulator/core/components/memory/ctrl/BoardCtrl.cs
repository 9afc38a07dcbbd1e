/*
 * Holds the emulated board's input and output state: red and green LED bit words, eight hex-digit
 * segment words, a switch word, a two-port joystick word and three keyboard lock flags. Setters
 * change that state and getters read it back, the LED and hex getters one bit at a time, with
 * out-of-range indices read as false or ignored. The constructor clears everything through the
 * same setters, and the scan code translator is only stored and handed out.
 */
using System;
using ucore_emulator.common;

namespace ucore_emulator.core.components.memory.ctrl
{
    public class BoardCtrl
    {
        const int m_rledCount = 18;
        const int m_gledCount = 9;
        const int m_hexCount = 8;

        ScanCodeTranslator m_scanCodeTranslator;
        public ScanCodeTranslator scanCodeTranslator
        {
            get { return m_scanCodeTranslator; }
        } bool m_keyBoard_caps;
        bool m_keyBoard_scroll;
        bool m_keyBoard_num;
        uint m_rled;
        uint m_gled;
        uint[] m_hex = new uint[m_hexCount];
        uint m_sw;
        ushort m_joys;

        /// <summary>
        /// Set 0 with a reset mask of all ones turns every LED off; hex digits and switches are
        /// zeroed too.
        /// </summary>
        public BoardCtrl(ScanCodeTranslator iScanCodeTranslator)
        {
            m_scanCodeTranslator = iScanCodeTranslator;
            set_rled(0, uint.MaxValue);
            set_gled(0, uint.MaxValue);
            for (uint i = 0; i < m_hexCount; ++i)
                set_hex(i, 0);
            set_sw(0);
        }
        /// <summary>
        /// Only the low 19 switch bits are reported; after set_sw(0xFFFFF) this returns 0x7FFFF.
        /// </summary>
        public void get_sw(out uint sw)
        {
            sw = m_sw & 0x7ffff; // 19 bit mask
        }

        public void set_sw(uint sw)
        {
            m_sw = sw;
        }
        /// <summary>
        /// Sets or clears the single switch bit at position sw, leaving the others untouched.
        /// </summary>
        public void set_sw(int sw, bool on)
        {
            if (on) m_sw |= (uint)(1 << sw);
            else m_sw &= ~(uint)(1 << sw);
        }
        /// <summary>
        /// Only the bits of the reset mask change: they are cleared, then lit where set has them.
        /// For example, set=1, reset=uint.MaxValue leaves only LED 0 on.
        /// </summary>
        public void set_rled(uint set, uint reset)
        {
            m_rled &= ~reset;
            m_rled |= set & reset;
        }
        /// <summary>
        /// Same masked update as set_rled, for the green LEDs.
        /// </summary>
        public void set_gled(uint set, uint reset)
        {
            m_gled &= ~reset;
            m_gled |= set & reset;
        }
        /// <summary>
        /// Indices of 8 or more are ignored without error.
        /// </summary>
        public void set_hex(uint i, uint value)
        {
            if (i < m_hexCount)
                m_hex[i] = value;
        }
        /// <summary>
        /// Bit i of the red word; indices 18 and up read as off even if set through set_rled.
        /// </summary>
        public bool get_rled(uint i)
        {
            return i < m_rledCount ? ((m_rled >> (int)i) & 1) == 1 : false;
        }
        public bool get_gled(uint i)
        {
            return i < m_gledCount ? ((m_gled >> (int)i) & 1) == 1 : false;
        }
        /// <summary>
        /// Tests segment bit d of hex digit i; digit indices of 8 or more read as off.
        /// </summary>
        public bool get_hex(uint i, uint d)
        {
            return i < m_hexCount ? ((m_hex[i] >> (int)d) & 1) == 1 : false;
        }
        
        public void get_joys(out ushort joys)
        {
            joys = m_joys;
        }

        public enum joystick_e
        {
            JS_UP,JS_DOWN,JS_LEFT,JS_RIGHT,JS_BC,JS_BB,JS_BA
        }

        /// <summary>
        /// Each port owns one byte of the joystick word, with the seven inputs on bits 7 down to 1
        /// and bit 0 unused; port 1 JS_UP gives mask 0x80 shifted by 8, bit 15. Ports above 1 shift
        /// the mask out of the 16 bits, so set and clear both leave the word as it is.
        /// </summary>
        public void set_joy(int port,joystick_e type,bool set)
        {
            ushort mask = 0;
            switch(type)
            {
                case joystick_e.JS_UP: mask = 1 << 7; break;
                case joystick_e.JS_DOWN: mask = 1 << 6; break;
                case joystick_e.JS_LEFT: mask = 1 << 5; break;
                case joystick_e.JS_RIGHT: mask = 1 << 4; break;
                case joystick_e.JS_BC: mask = 1 << 3; break;
                case joystick_e.JS_BB: mask = 1 << 2; break;
                case joystick_e.JS_BA: mask = 1 << 1; break;
            }
            if (set)
                m_joys |= (ushort)(mask << port * 8);
            else
                m_joys &= (ushort)~(ushort)(mask << port * 8);

        }

        public uint hexCount
        {
            get
            {
                return m_hexCount;
            }
        }
        public uint rledCount
        {
            get
            {
                return m_rledCount;
            }
        }
        public uint gledCount
        {
            get
            {
                return m_gledCount;
            }
        }

        public enum keyBoardStatus
        {
            KS_CAPS, KS_SCROLL, KS_NUM
        }
        /// <summary>
        /// Maps the exact, case-sensitive labels CAPS, SCRL and NUM; any other string throws.
        /// </summary>
        public static keyBoardStatus keyBoardStatusToEnum(string sel)
        {
            switch (sel)
            {
                case "CAPS": return keyBoardStatus.KS_CAPS;
                case "SCRL":return        keyBoardStatus.KS_SCROLL;
                case "NUM":return        keyBoardStatus.KS_NUM;
            }
            throw new Exception("keyBoardStatusToEnum: illegal input value");
        }

        public bool getKeyBoardStatus(keyBoardStatus sel)
        {
            switch (sel)
            {
                case keyBoardStatus.KS_CAPS: return m_keyBoard_caps;
                case keyBoardStatus.KS_SCROLL: return m_keyBoard_scroll;
                case keyBoardStatus.KS_NUM: return m_keyBoard_num;
            }
            throw new Exception("getKeyBoardStatus: illegal input value");
        }

        public void setKeyBoardStatus(keyBoardStatus sel, bool value)
        {
            switch (sel)
            {
                case keyBoardStatus.KS_CAPS:  m_keyBoard_caps=value; break;
                case keyBoardStatus.KS_SCROLL: m_keyBoard_scroll = value; break;
                case keyBoardStatus.KS_NUM: m_keyBoard_num = value; break;
                default: throw new Exception("setKeyBoardStatus: illegal input value");
            }
        }
    }
}
