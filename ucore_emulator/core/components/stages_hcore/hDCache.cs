/*
 * Models a data cache that holds a single line of 64 word slots, each slot with its own valid
 * flag. The tag is the address shifted right by six, and the low six bits pick the slot. Writes
 * fill the line; reads report a hit or a miss.
 */
using System;
using xcore_tools.Common;

namespace ucore_emulator.core.components.stages_hcore
{
    public class hDCache : bitExtraction, core.components.stages.IStage
    {
        const int lineWidthBits = 6;
        const UInt32 lineWidth = 1 << lineWidthBits;
        UInt32 tag = 0;
        bool[] valids = new bool[lineWidth];
        UInt32[] ldata = new UInt32[lineWidth];

        public hDCache()
        {
            reset();
        }


        public void write(uint address, uint data)
        {
            // Writing into a different line drops every slot of the old one. For example, address
            // 0x1234 gives tag 0x48 and slot 0x34.
            if (tag != address >> lineWidthBits)
            {
                for (int i = 0; i < lineWidth; i++)
                    valids[i] = false;
            }
            tag = address >> lineWidthBits;
            valids[address & (lineWidth-1)] = true;
            ldata[address & (lineWidth - 1)] = data;
        }

        public bool read(uint address, out uint data)
        {
            bool hit = false;
            // This value is returned together with false on a miss.
            data = 0xfee0c1fe;
            if ((tag == address >> lineWidthBits) && valids[address & (lineWidth - 1)])
            {
                data = ldata[address & (lineWidth - 1)];
                hit = true;
            }
            return hit;
        }

        public void reset()
        {
            tag = 0;
            for (int i = 0; i < lineWidth; i++)
                valids[i] = false;
        }
    }
}
