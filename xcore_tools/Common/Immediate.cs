using System;

namespace xcore_tools.Common {
    public class Immediate {
        public static int translate(int din, int widthBits, bool signed, bool cut = false, bool noTest = false) {
            // internal representation of immediate values
            int mask = (1 << widthBits) - 1;
            // Example for widthBits 8: signed accepts -128 .. 127 and unsigned accepts 0 .. 255.
            int maxVal = signed ? ((1 << widthBits) - 1) / 2 : (1 << widthBits) - 1;
            int minVal = signed ? -((1 << widthBits) / 2) : 0;
            // cut masks din to its low widthBits bits before the range check, so a value that is
            // too wide wraps and passes; a signed field takes those bits as two's complement.
            if (cut) {
                din = din & mask;
                if (signed && din > maxVal) {
                    din -= mask + 1;
                }
            }
            if (din < minVal || din > maxVal) {
                throw new Exception(String.Format("Illegal immediate value  '" + din + "' type {0} range is ({1} .. {2})", signed ? "signed" : "unsigned", minVal, maxVal));
            }
            return din;
        }
    }
}
