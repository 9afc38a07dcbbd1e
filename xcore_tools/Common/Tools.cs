/*
 * Holds small helpers shared by the tools: a parser for decimal, hex, binary and single-character
 * integer text, a Stopwatch-based timer, a regex-and-tag pair, sign extension and bit-field
 * extraction on 16- to 128-bit words, and a fixed-length delay line. The classes do not depend on
 * one another, except that bitExtraction uses UInt128 for its widest overloads.
 */
using System;
using System.Diagnostics;

using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace xcore_tools.Common {
    public class Tools {
        // parse a string to int value
        public static int extractInteger(string txt) {
            // A prefix is looked at only when the text has more than one character. For example,
            // "$1F" gives 31, "%101" gives 5, "'A" gives 65 and "42" stays decimal.
            int baseN = 10;
            if (txt.Length > 1) {
                if (txt[0] == '$') {
                    txt = txt.Remove(0, 1);
                    baseN = 16;
                } else if (txt[0] == '%') {
                    txt = txt.Remove(0, 1);
                    baseN = 2;
                } else if (txt[0] == '\'') {
                    // A quote must be followed by exactly one character, and its UTF-16 code is
                    // returned as the value.
                    if (txt.Length > 2) {
                        throw new Exception("error: accept only one char after '\n");
                    }
                    return txt[1];
                }
            }
            return Convert.ToInt32(txt, baseN);
        }
    }

    /// <summary>
    /// Measures time in seconds between calls to start and stop. elapsed is meaningful only after
    /// both have been called in that order, since either timestamp is 0 until its call.
    /// </summary>
    public class hiresCounter {
        long m_startTime;
        long m_stopTime;
        long m_freq;

        public hiresCounter() {
            m_startTime = 0;
            m_stopTime = 0;
            // Timestamp ticks per second, read once so every conversion uses the same rate.
            m_freq = Stopwatch.Frequency;
        }

        public void start() {
            m_startTime = this.current();
        }
        public void stop() {
            m_stopTime = this.current();
        }
        public double elapsed() {
            return this.calculate(m_stopTime, m_startTime);
        }

        /// <summary>
        /// Converts a tick difference to seconds. For example, 3,000,000 ticks at 10,000,000 ticks
        /// per second gives 0.3.
        /// </summary>
        public double calculate(long s1, long s2) {
            return (double)(s1-s2) / this.frequency();
        }

        public long current() {
            return Stopwatch.GetTimestamp();
        }
        public long frequency() {
            return m_freq;
        }
    }

    /// <summary>
    /// Pairs a regex with the tag that a match of it is reported as. The constructor sets both
    /// public fields.
    /// </summary>
    public class parsePattern<PATTERN_TYPE> { // and which token class to use (e.g. commentsLine...)
        public Regex regex;
        public PATTERN_TYPE patternType;

        // constructor
        public parsePattern(Regex iregex, PATTERN_TYPE ipatternType) {
            regex = iregex;
            patternType = ipatternType;
        }
    }

    [Serializable]
    public class bitExtraction {
        // sign-extend words to signed 32-bit int & signed 64-bit int
        protected static Int32 exts(ushort din, int w) {
            // w is the index of the sign bit. Shifting left by 31-w puts that bit at bit 31, and
            // the arithmetic right shift copies it back down through the upper bits. For example,
            // din 0x80 with w 7 gives -128.
            int sft = 31-w;
            Int32 intDin = din;
            intDin <<= sft;
            intDin >>= sft;
            return intDin;
        }
        protected static Int32 exts(UInt32 din, int w) {
            int sft = 31-w;
            Int32 intDin = (Int32)din;
            intDin <<= sft;
            intDin >>= sft;
            return intDin;
        }
        protected static Int64 exts(UInt64 din, int w) {
            int sft = 63-w;
            Int64 intDin = (Int64)din;
            intDin <<= sft;
            intDin >>= sft;
            return intDin;
        }
        // general bit extraction routines
        protected static ushort extr(ushort din, int e, int s) { // end start
            // Returns bits e down to s inclusive, right-aligned. The left shift drops the bits
            // above e, and the right shift drops the bits below s. For ushort, the compound shift
            // truncates to 16 bits, so 0xABCD with e 7 and s 4 becomes 0xCD00 and then 0xC.
            int sft = 15-e;
            din <<= sft; // left align
            din >>= sft+s; // right align
            return din;
        }
        protected static ushort extr(ushort din, int e) {
            return extr(din, e, e); // single bit extraction
        }

        protected static UInt32 extr(UInt32 din, int e, int s) { // end start
            int sft = 31-e;
            din <<= sft; // left align
            din >>= sft+s; // right align
            return din;
        }
        protected static UInt32 extr(UInt32 din, int e) {
            return extr(din, e, e); // single bit extraction
        }

        protected static UInt64 extr(UInt64 din, int e, int s) { // end start
            int sft = 63-e;
            din <<= sft; // left align
            din >>= sft+s; // right align
            return din;
        }
        protected static UInt64 extr(UInt64 din, int e) {
            return extr(din, e, e) & 0x1; // single bit extraction
        }

        protected static Common.UInt128 extr(Common.UInt128 din, int e, int s) { // end start
            int sft = 127-e;
            din <<= sft; // left align
            din >>= sft+s; // right align
            return din;
        }
        protected static Common.UInt128 extr(Common.UInt128 din, int e) {
            return extr(din, e, e) & 0x1; // single bit extraction
        }
    }

    /// <summary>
    /// A fixed-length delay line over a ring buffer: process returns the value passed delayLength
    /// calls earlier, and default(T) until the buffer has filled. delayLength must be at least 1,
    /// since a zero-length buffer has no slot to read.
    /// </summary>
    public class delay<T> {
        T[] buffer;
        UInt32 counter;
        UInt32 length;

        public delay(UInt32 delayLength) {
            buffer = new T[delayLength];
            counter = 0;
            length = delayLength;
        }

        public T process(T data) {
            // The oldest slot is read before it is overwritten, so length 1 delays by one call.
            T oldest = buffer[counter];
            buffer[counter] = data;
            counter++;
            counter %= length;
            return oldest;
        }
    }
}
