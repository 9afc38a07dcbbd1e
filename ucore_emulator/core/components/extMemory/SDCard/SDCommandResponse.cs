/*
 * Holds one card response as the controller reads it back. Both constructors draw a random 7-bit
 * crc7, set crc7expected equal to it, and set commandPass to true. The two-word form puts argh in
 * arg[7] and argl in arg[6]. The array form copies into arg[0] upward, throws beyond eight
 * elements, and leaves unset slots zero.
 */
using System;
using System.Linq;
namespace ucore_emulator.core.components.extMemory.SDCard
{
    // ------------------------------------------------------------------------
    // SDCommandResponse
    // ------------------------------------------------------------------------
    public class SDCommandResponse
    {
        private System.Random m_rnd = new Random();

        public ushort cmd;
        public ushort crc7;
        public ushort crc7expected;
        public bool commandPass;
        public UInt16[] arg = new UInt16[8];
        

        public SDCommandResponse(ushort icmd, UInt16 argh, UInt16 argl)
        {
            crc7 = crc7expected = (ushort)(m_rnd.Next() & 0x7f);
            cmd = icmd;
            arg[7] = argh;
            arg[6] = argl;
            commandPass = true;
        }

        public SDCommandResponse(ushort icmd, ushort[] iarg)
        {
            crc7 = crc7expected = (ushort)(m_rnd.Next() & 0x7f);
            cmd = icmd;
            
            if(iarg.Count() > arg.Count())
            {
                throw new Exception("internal error: SDResponse got to much arguments");
            }

            for (int i = 0; i < iarg.Count(); i++)
            {
                arg[i] = iarg[i];
            }
            commandPass = true;
        }
    }
}
