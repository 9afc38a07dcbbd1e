/*
 * Collects bytes in memory and writes 16- and 32-bit values high byte first. The internal Read
 * overloads read them back by element index, and the single-value reads return 0 for bytes past
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace gfx_convert_library.Store
{
    public class DataStream
    {
        List<byte> m_datas;
        public DataStream()
        {
            m_datas = new List<byte>();
        }
        public void Write(byte b)
        {
            m_datas.Add(b);
        }
        public long Length
        {
            get { return m_datas.Count; }
        }
        public void Write(ushort b)
        {
            // Example: 0x88CA is stored as 0x88 followed by 0xCA.
            m_datas.Add((byte)(b >> 8));
            m_datas.Add((byte)(b));
        }
        public void Write(uint b)
        {
            m_datas.Add((byte)(b >> 24));
            m_datas.Add((byte)(b >> 16));
            m_datas.Add((byte)(b >> 8));
            m_datas.Add((byte)(b));
        }
        internal void Read(byte[] buffer, int start, int count)
        {
            // Copies each byte to the same position in buffer, so buffer needs at least
            // start+count bytes; a position past the stored data throws from the list.
            for (int a = start; a < start + count; a++)
            {
                buffer[a] = m_datas[a];
            }
        }
        internal void Read(out byte data, int pos)
        {
            data = 0;
            if(pos < m_datas.Count)
            {
                data = m_datas[pos];
            }
        }
        internal void Read(out ushort data,int pos)
        {
            byte highByte;
            // pos counts ushorts, so element 3 reads bytes 6 and 7.
            Read(out highByte,pos*2);

            byte lowByte;
            Read(out lowByte, pos * 2+1);

            data = (ushort)((highByte << 8) | lowByte);
        }
        internal void Read(out uint data,int pos)
        {
            byte data0;
            // pos counts uints, so element 2 reads bytes 8 to 11, and the first becomes the top
            // byte.
            Read(out data0,pos*4);
            byte data1;
            Read(out data1,pos*4+1);
            byte data2;
            Read(out data2,pos*4+2);
            byte data3;
            Read(out data3,pos*4+3);

            data = ((uint)data0) << 24 | ((uint)data1) << 16 | ((uint)data2) << 8 | ((uint)data3) << 0;

        }
    }
}
