/*
 * Decodes a byte sent over a two-wire bus from sampled clock and data levels and prints each byte
 * in hex and binary. write is called once per sample and advances a state machine: wait for both
 * lines high, then a high clock with data low as the start, then eight data bits, first bit most
 * significant, then one acknowledge slot that emits the byte and rearms the search for a start.
 * Output goes through print to the optional sink.
 */
using xcore_tools;

namespace ucore_emulator.core.components.memory.ctrl
{
    public class I2C : IPrint
    {
        public enum I2CState_e
        {
            WAIT_START_A,
            WAIT_START_B,
            D0,D1,D2,D3,D4,D5,D6,D7,ACK
        }
        
        I2CState_e m_I2CState;
        IPrint m_iprint;
        /// <summary>
        /// Received bits, stored with the first bit at index 7; '?' until a bit arrives.
        /// </summary>
        char[] m_bits = new char[8];
        public I2C(IPrint iprint)
        {
            m_I2CState = I2CState_e.WAIT_START_A;
            m_iprint = iprint;
            for (int i = 0; i < 8; ++i) m_bits[i] = '?';

        }
        /// <summary>
        /// There is no edge detection: every call with sck high consumes one bit or state, and
        /// calls with sck low never change state.
        /// </summary>
        public void write(bool sck, bool sda)
        {
            switch (m_I2CState)
            {

                case I2CState_e.WAIT_START_A:
                    if (sda && sck) m_I2CState = I2CState_e.WAIT_START_B;
                    break;
                case I2CState_e.WAIT_START_B:
                    if (sck && !sda) 
                        m_I2CState = I2CState_e.D0;
                    break;
                case I2CState_e.D0:
                    if (sck)
                    {
                        m_bits[7] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.D1;
                    }
                    break;
                case I2CState_e.D1:
                    if (sck)
                    {
                        m_bits[6] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.D2;
                    }
                    break;
                case I2CState_e.D2:
                    if (sck)
                    {
                        m_bits[5] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.D3;
                    }
                    break;
                case I2CState_e.D3:
                    if (sck)
                    {
                        m_bits[4] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.D4;
                    }
                    break;
                case I2CState_e.D4:
                    if (sck)
                    {
                        m_bits[3] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.D5;
                    }
                    break;
                case I2CState_e.D5:
                    if (sck)
                    {
                        m_bits[2] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.D6;
                    }
                    break;
                case I2CState_e.D6:
                    if (sck)
                    {
                        m_bits[1] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.D7;
                    }
                    break;
                case I2CState_e.D7:
                    if (sck)
                    {
                        m_bits[0] = sda ? '1' : '0';
                        m_I2CState = I2CState_e.ACK;
                    }
                    break;
                case I2CState_e.ACK:
                    // The data level in the acknowledge slot is not checked; the first high clock
                    // ends the byte.
                    if (sck)
                    {
                        m_I2CState = I2CState_e.WAIT_START_A;
                        string s = "";
                        int v = 0;
                        for (int i = 0; i < 8; ++i)
                        {
                            // Rebuilds the byte first bit first; received 1,0,1,0,0,0,0,0 gives v
                            // 0xA0 and s "10100000", printed as "I2C packet $A0 %10100000".
                            v <<= 1; v |= m_bits[7 - i] == '1' ? 1 : 0;
                            s += m_bits[7 - i];
                        }
                        print(string.Format("I2C packet ${0:X2} %{1}\n", v, s));
                    }
                    break;

            }
        }

        /// <summary>
        /// Output is dropped when no sink was given.
        /// </summary>
        public void print(string txt)
        {
            if (m_iprint != null) m_iprint.print(txt);

        }

        public void dprint(string txt)
        {
            if (m_iprint != null) m_iprint.dprint(txt);
        }

    }
}
