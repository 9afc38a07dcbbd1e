/*
 * Represents a 128-bit unsigned value as two 64-bit halves, with OR, AND, equality and shift
 * operators, a conversion from ulong and a conversion to uint. bitExtraction uses it for 128-bit
 * fields, and the shifts move bits between the halves by hand.
 */
using System;

namespace xcore_tools.Common {
    public class UInt128 {
        ulong l;
        ulong h;

        public UInt128() {
            this.h = this.l = 0;
        }

        public UInt128(ulong v) {
            this.l = v;
            this.h = 0;
        }

        public static UInt128 operator|(UInt128 a, UInt128 b) {
            UInt128 r = new UInt128();
            r.l = a.l | b.l;
            r.h = a.h | b.h;
            return r;
        }

        public static bool operator==(UInt128 a, UInt128 b) {
            return (a.l == b.l) && (a.h == b.h);
        }

        public static bool operator!=(UInt128 a, UInt128 b) {
            return (a.l != b.l) || (a.h != b.h);
        }


        // = operator from ulong (allows langauges that do not support ulong, use UInt128)
        public static implicit operator UInt128 (ulong a) {
            UInt128 r = new UInt128();
            r.l = a;
            r.h = 0;
            return r;
        }

        // = operator to uint
        public static implicit operator uint (UInt128 a) {
            // Keeps only the low 32 bits of the low half and drops the high half entirely.
            return (uint)a.low;
        }

        // bitwise and operator
        public static UInt128 operator&(UInt128 a, UInt128 b) {
            UInt128 r = new UInt128();
            r.l = a.l & b.l;
            r.h = a.h & b.h;
            return r;
        }

        // operator <<
        public static UInt128 operator<<(UInt128 a, int sft) {
            // Each half is shifted on its own first, and a shift of 64 or more clears it; the bits
            // that cross between the halves are added next.
            UInt128 r = new UInt128();
            if (sft < 64) {
                r.l = a.l<<sft;
            } else {
                r.l = 0;
            }
            if (sft < 64) {
                r.h = a.h<<sft;
            } else {
                r.h = 0;
            }
            // Carries bits from low to high. For sft 4, the top 4 bits of l (l>>60) enter h; for
            // sft 70, h gets l<<6; for sft 64, h gets l unchanged. sft 0 is excluded because a
            // ulong shift by 64 acts as a shift by 0 and would copy l into h.
            if ((64-sft) < 64) {
                if ((64-sft) < 0) {
                    r.h = r.h | (a.l<<-(64-sft));
                } else {
                    r.h = r.h | (a.l>>(64-sft));
                }
            }
            return r;
        }

        // operator >>
        public static UInt128 operator>>(UInt128 a, int sft) {
            UInt128 r = new UInt128();
            if (sft < 64) {
                r.l = a.l>>sft;
            } else {
                r.l = 0;
            }
            // Mirrors the left shift: bits leaving the bottom of h enter the top of l. For
            // example, sft 4 ORs h<<60 into l, and sft 64 moves h into l.
            if ((64-sft) < 64) {
                if ((64-sft) < 0) {
                    r.l = r.l | (a.h>>-(64-sft));
                } else {
                    r.l = r.l | (a.h<<(64-sft));
                }
            }
            if (sft < 64) {
                r.h = a.h>>sft;
            } else {
                r.h = 0;
            }
            return r;
        }

        public ulong low { get { return l; } set { l = value; } }
        public ulong high { get { return h; } set { h = value; } }
    }
}
