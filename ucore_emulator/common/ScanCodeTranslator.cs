/*
 * Turns Windows Forms key events into keyboard scan-code byte sequences and buffers them in a FIFO
 * shared between threads. translate only builds the bytes for one press or release and does not
 * touch the queue. A caller passes that list to addKeys to queue it. The consuming side checks
 * hasData or lookScan before taking bytes one at a time with popScan. Changes to the queue and
 * reads of its head run inside a lock on the queue object itself, and reset empties it. A release
 * is normally the press code with 0xf0 in front of it, and keys needing a 0xe0 prefix keep it on
 * both press and release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ucore_emulator.common
{
    public class ScanCodeTranslator
    {
        #region private data

        /// <summary>
        /// Pending scan-code bytes in arrival order; the same object is the lock for every method
        /// that changes the queue or reads its head.
        /// </summary>
        private Queue<byte> m_codes;

        #endregion

        public ScanCodeTranslator()
        {
            m_codes = new Queue<byte>();
        }

        /// <summary>
        /// Drops every queued byte, including the rest of a multi-byte sequence whose first bytes
        /// the reader has already taken.
        /// </summary>
        public void reset()
        {
            lock (m_codes) m_codes.Clear();
        }

        /// <summary>
        /// True while at least one byte is waiting; it reads the count without locking, and
        /// lookScan calls it from inside its lock so the check and First see the same queue.
        /// </summary>
        public bool hasData
        {
            get { return m_codes.Count != 0; }
        }

        public void addKey(byte b)
        {
            // the window adds keys while the ucore thread reads them
            lock (m_codes) m_codes.Enqueue(b);
        }

        /// <summary>
        /// Enqueues the bytes in list order, taking the lock separately for each one, so a reader
        /// running at the same time can pop the start of a sequence before its later bytes arrive;
        /// an empty list queues nothing.
        /// </summary>
        public void addKeys(List<byte> lb)
        {
            foreach (var b in lb)
            {
                addKey(b);
            }
        }

        /// <summary>
        /// Peeks at the next byte without removing it; on an empty queue it returns 0xee instead of
        /// throwing, so it can be polled.
        /// </summary>
        public byte lookScan()
        {
            lock (m_codes) return hasData ? m_codes.First<byte>() : (byte)0xee;
        }

        /// <summary>
        /// Removes and returns the oldest byte; callers must check hasData first, because
        /// Queue.Dequeue throws InvalidOperationException when the queue is empty.
        /// </summary>
        public byte popScan()
        {
            lock (m_codes) return m_codes.Dequeue();
        }

        /// <summary>
        /// Builds the bytes for one key change: pressed selects the press bytes, false the release
        /// bytes. Keys with no case, and the explicit no-op cases at the end, give an empty list,
        /// so queuing that result adds nothing. Example: Keys.A pressed gives [0x1C], released
        /// gives [0xf0, 0x1c].
        /// </summary>
        public List<byte> translate(Keys k, bool pressed)
        {
            List<byte> result = new List<byte>();

            // Only bare key codes match, so a value with modifier flags added, such as Keys.A
            // combined with Keys.Shift, matches no case and yields an empty list.
            switch (k)
            {
                case Keys.Back: if (pressed) { result.Add(0x66); } else { result.Add(0xf0); result.Add(0x66); } break;
                case Keys.Tab: if (pressed) { result.Add(0x0d); } else { result.Add(0xf0); result.Add(0x0d); } break;
                case Keys.Return: if (pressed) { result.Add(0x5a); } else { result.Add(0xf0); result.Add(0x5a); } break;
                // Only ShiftKey is matched, so LShiftKey and RShiftKey get no bytes; the same
                // holds for the left and right variants of ControlKey and Menu below.
                case Keys.ShiftKey: if (pressed) { result.Add(0x12); } else { result.Add(0xf0); result.Add(0x12); } break;
                case Keys.ControlKey: if (pressed) { result.Add(0x14); } else { result.Add(0xf0); result.Add(0x14); } break;
                case Keys.Menu: if (pressed) { result.Add(0x11); } else { result.Add(0xf0); result.Add(0x11); } break;
                // Pause emits only on press, and that single eight-byte sequence already holds
                // both its press and its 0xf0 release bytes; releasing Pause yields an empty list.
                case Keys.Pause: if (pressed) { result.Add(0xe1); result.Add(0x14); result.Add(0x77); result.Add(0xe1); result.Add(0xf0); result.Add(0x14); result.Add(0xf0); result.Add(0x77); } break;
                // Caps Lock is translated like any other key; translate keeps no toggle or
                // modifier state, so each key always maps to the same bytes.
                case Keys.Capital: if (pressed) { result.Add(0x58); } else { result.Add(0xf0); result.Add(0x58); } break;
                case Keys.Escape: if (pressed) { result.Add(0x76); } else { result.Add(0xf0); result.Add(0x76); } break;
                case Keys.Space: if (pressed) { result.Add(0x29); } else { result.Add(0xf0); result.Add(0x29); } break;
                // The navigation keys from here through Delete reuse the base codes of keypad keys
                // (End 0x69 equals NumPad1, Left 0x6b equals NumPad4) and differ only by the 0xe0
                // prefix. On release the 0xf0 comes after the 0xe0, not before it.
                case Keys.Prior: if (pressed) { result.Add(0xe0); result.Add(0x7d); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x7d); } break;
                case Keys.Next: if (pressed) { result.Add(0xe0); result.Add(0x7a); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x7a); } break;
                case Keys.End: if (pressed) { result.Add(0xe0); result.Add(0x69); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x69); } break;
                case Keys.Home: if (pressed) { result.Add(0xe0); result.Add(0x6c); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x6c); } break;
                case Keys.Left: if (pressed) { result.Add(0xe0); result.Add(0x6b); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x6b); } break;
                case Keys.Up: if (pressed) { result.Add(0xe0); result.Add(0x75); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x75); } break;
                case Keys.Right: if (pressed) { result.Add(0xe0); result.Add(0x74); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x74); } break;
                case Keys.Down: if (pressed) { result.Add(0xe0); result.Add(0x72); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x72); } break;
                // Print Screen sends two prefixed codes on press, 0x12 then 0x7c, and releases
                // them in reverse order, 0x7c then 0x12, each as 0xe0 0xf0 code.
                case Keys.Snapshot: if (pressed) { result.Add(0xe0); result.Add(0x12); result.Add(0xe0); result.Add(0x7c); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x7c); result.Add(0xe0); result.Add(0xf0); result.Add(0x12); } break;
                case Keys.Insert: if (pressed) { result.Add(0xe0); result.Add(0x70); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x70); } break;
                case Keys.Delete: if (pressed) { result.Add(0xe0); result.Add(0x71); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x71); } break;
                case Keys.D0: if (pressed) { result.Add(0x45); } else { result.Add(0xF0); result.Add(0x45); } break;
                case Keys.D1: if (pressed) { result.Add(0x16); } else { result.Add(0xF0); result.Add(0x16); } break;
                case Keys.D2: if (pressed) { result.Add(0x1E); } else { result.Add(0xF0); result.Add(0x1E); } break;
                case Keys.D3: if (pressed) { result.Add(0x26); } else { result.Add(0xF0); result.Add(0x26); } break;
                case Keys.D4: if (pressed) { result.Add(0x25); } else { result.Add(0xF0); result.Add(0x25); } break;
                case Keys.D5: if (pressed) { result.Add(0x2E); } else { result.Add(0xF0); result.Add(0x2E); } break;
                case Keys.D6: if (pressed) { result.Add(0x36); } else { result.Add(0xF0); result.Add(0x36); } break;
                case Keys.D7: if (pressed) { result.Add(0x3D); } else { result.Add(0xF0); result.Add(0x3D); } break;
                case Keys.D8: if (pressed) { result.Add(0x3E); } else { result.Add(0xF0); result.Add(0x3E); } break;
                case Keys.D9: if (pressed) { result.Add(0x46); } else { result.Add(0xF0); result.Add(0x46); } break;
                case Keys.A: if (pressed) { result.Add(0x1C); } else { result.Add(0xf0); result.Add(0x1c); } break;
                case Keys.B: if (pressed) { result.Add(0x32); } else { result.Add(0xf0); result.Add(0x32); } break;
                case Keys.C: if (pressed) { result.Add(0x21); } else { result.Add(0xf0); result.Add(0x21); } break;
                case Keys.D: if (pressed) { result.Add(0x23); } else { result.Add(0xf0); result.Add(0x23); } break;
                case Keys.E: if (pressed) { result.Add(0x24); } else { result.Add(0xf0); result.Add(0x24); } break;
                case Keys.F: if (pressed) { result.Add(0x2b); } else { result.Add(0xf0); result.Add(0x2b); } break;
                case Keys.G: if (pressed) { result.Add(0x34); } else { result.Add(0xf0); result.Add(0x34); } break;
                case Keys.H: if (pressed) { result.Add(0x33); } else { result.Add(0xf0); result.Add(0x33); } break;
                case Keys.I: if (pressed) { result.Add(0x43); } else { result.Add(0xf0); result.Add(0x43); } break;
                case Keys.J: if (pressed) { result.Add(0x3B); } else { result.Add(0xf0); result.Add(0x3b); } break;
                case Keys.K: if (pressed) { result.Add(0x42); } else { result.Add(0xf0); result.Add(0x42); } break;
                case Keys.L: if (pressed) { result.Add(0x4b); } else { result.Add(0xf0); result.Add(0x4b); } break;
                case Keys.M: if (pressed) { result.Add(0x3a); } else { result.Add(0xf0); result.Add(0x3a); } break;
                case Keys.N: if (pressed) { result.Add(0x31); } else { result.Add(0xf0); result.Add(0x31); } break;
                case Keys.O: if (pressed) { result.Add(0x44); } else { result.Add(0xf0); result.Add(0x44); } break;
                case Keys.P: if (pressed) { result.Add(0x4d); } else { result.Add(0xf0); result.Add(0x4d); } break;
                case Keys.Q: if (pressed) { result.Add(0x15); } else { result.Add(0xf0); result.Add(0x15); } break;
                case Keys.R: if (pressed) { result.Add(0x2d); } else { result.Add(0xf0); result.Add(0x2d); } break;
                case Keys.S: if (pressed) { result.Add(0x1b); } else { result.Add(0xf0); result.Add(0x1b); } break;
                case Keys.T: if (pressed) { result.Add(0x2c); } else { result.Add(0xf0); result.Add(0x2c); } break;
                case Keys.U: if (pressed) { result.Add(0x3c); } else { result.Add(0xf0); result.Add(0x3c); } break;
                case Keys.V: if (pressed) { result.Add(0x2a); } else { result.Add(0xf0); result.Add(0x2a); } break;
                case Keys.W: if (pressed) { result.Add(0x1d); } else { result.Add(0xf0); result.Add(0x1d); } break;
                case Keys.X: if (pressed) { result.Add(0x22); } else { result.Add(0xf0); result.Add(0x22); } break;
                case Keys.Y: if (pressed) { result.Add(0x35); } else { result.Add(0xf0); result.Add(0x35); } break;
                case Keys.Z: if (pressed) { result.Add(0x1a); } else { result.Add(0xf0); result.Add(0x1a); } break;
                // Keypad digits carry no prefix, so a reader can tell NumPad8 (0x75) from Up (0xe0
                // 0x75) only by whether 0xe0 came first.
                case Keys.NumPad0: if (pressed) { result.Add(0x70); } else { result.Add(0xF0); result.Add(0x70); } break;
                case Keys.NumPad1: if (pressed) { result.Add(0x69); } else { result.Add(0xF0); result.Add(0x69); } break;
                case Keys.NumPad2: if (pressed) { result.Add(0x72); } else { result.Add(0xF0); result.Add(0x72); } break;
                case Keys.NumPad3: if (pressed) { result.Add(0x7a); } else { result.Add(0xF0); result.Add(0x7a); } break;
                case Keys.NumPad4: if (pressed) { result.Add(0x6b); } else { result.Add(0xF0); result.Add(0x6b); } break;
                case Keys.NumPad5: if (pressed) { result.Add(0x73); } else { result.Add(0xF0); result.Add(0x73); } break;
                case Keys.NumPad6: if (pressed) { result.Add(0x74); } else { result.Add(0xF0); result.Add(0x74); } break;
                case Keys.NumPad7: if (pressed) { result.Add(0x6c); } else { result.Add(0xF0); result.Add(0x6c); } break;
                case Keys.NumPad8: if (pressed) { result.Add(0x75); } else { result.Add(0xF0); result.Add(0x75); } break;
                case Keys.NumPad9: if (pressed) { result.Add(0x7d); } else { result.Add(0xF0); result.Add(0x7d); } break;
                case Keys.Multiply: if (pressed) { result.Add(0x7c); } else { result.Add(0xF0); result.Add(0x7c); } break;
                case Keys.Add: if (pressed) { result.Add(0x79); } else { result.Add(0xF0); result.Add(0x79); } break;
                // Numpad slash (Divide) is the only numpad key here sent with the 0xe0 prefix.
                case Keys.Divide: if (pressed) { result.Add(0xE0); result.Add(0x4A); } else { result.Add(0xe0); result.Add(0xf0); result.Add(0x4a); } break;
                case Keys.Subtract: if (pressed) { result.Add(0x7b); } else { result.Add(0xF0); result.Add(0x7b); } break;
                case Keys.Decimal: if (pressed) { result.Add(0x71); } else { result.Add(0xF0); result.Add(0x71); } break;
                case Keys.F1: if (pressed) { result.Add(0x05); } else { result.Add(0xF0); result.Add(0x05); } break;
                case Keys.F2: if (pressed) { result.Add(0x06); } else { result.Add(0xF0); result.Add(0x06); } break;
                case Keys.F3: if (pressed) { result.Add(0x04); } else { result.Add(0xF0); result.Add(0x04); } break;
                case Keys.F4: if (pressed) { result.Add(0x0C); } else { result.Add(0xF0); result.Add(0x0c); } break;
                case Keys.F5: if (pressed) { result.Add(0x03); } else { result.Add(0xF0); result.Add(0x03); } break;
                case Keys.F6: if (pressed) { result.Add(0x0B); } else { result.Add(0xF0); result.Add(0x0b); } break;
                case Keys.F7: if (pressed) { result.Add(0x83); } else { result.Add(0xF0); result.Add(0x83); } break;
                case Keys.F8: if (pressed) { result.Add(0x0A); } else { result.Add(0xF0); result.Add(0x0a); } break;
                case Keys.F9: if (pressed) { result.Add(0x01); } else { result.Add(0xF0); result.Add(0x01); } break;
                case Keys.F10: if (pressed) { result.Add(0x09); } else { result.Add(0xF0); result.Add(0x09); } break;
                case Keys.F11: if (pressed) { result.Add(0x78); } else { result.Add(0xF0); result.Add(0x78); } break;
                case Keys.F12: if (pressed) { result.Add(0x07); } else { result.Add(0xF0); result.Add(0x07); } break;
                // NumLock's 0x77 also appears inside the Pause sequence, where it follows 0xe1
                // 0x14 rather than standing alone.
                case Keys.NumLock: if (pressed) { result.Add(0x77); } else { result.Add(0xF0); result.Add(0x77); } break;
                case Keys.Scroll: if (pressed) { result.Add(0x7E); } else { result.Add(0xF0); result.Add(0x7e); } break;
                case Keys.Oemcomma: if (pressed) { result.Add(0x41); } else { result.Add(0xF0); result.Add(0x41); } break;
                case Keys.OemPeriod: if (pressed) { result.Add(0x49); } else { result.Add(0xF0); result.Add(0x49); } break;
                case Keys.OemMinus: if (pressed) { result.Add(0x4E); } else { result.Add(0xF0); result.Add(0x4e); } break;
                // OemQuestion shares 0x4A with keypad Divide and is told apart from it only by
                // Divide's 0xe0 prefix.
                case Keys.OemQuestion: if (pressed) { result.Add(0x4A); } else { result.Add(0xF0); result.Add(0x4a); } break;
                case Keys.OemSemicolon: if (pressed) { result.Add(0x4C); } else { result.Add(0xF0); result.Add(0x4c); } break;
                case Keys.OemQuotes: if (pressed) { result.Add(0x52); } else { result.Add(0xF0); result.Add(0x52); } break;
                case Keys.OemOpenBrackets: if (pressed) { result.Add(0x54); } else { result.Add(0xF0); result.Add(0x54); } break;
                case Keys.OemCloseBrackets: if (pressed) { result.Add(0x5B); } else { result.Add(0xF0); result.Add(0x5b); } break;

                // These keys, including the raw numeric values cast to Keys, are listed only so
                // that they fall through to an empty list, the same as keys with no case at all.
                case Keys.LineFeed:
                case Keys.Clear:
                case (Keys)0x0B:
                case (Keys)0x0E:
                case (Keys)0x0F:
                case Keys.KanaMode:
                case (Keys)0x16:
                case Keys.JunjaMode:
                case Keys.FinalMode:
                case Keys.HanjaMode:
                case (Keys)0x1A:
                case Keys.IMEConvert:
                case Keys.IMENonconvert:
                case Keys.IMEAccept:
                case Keys.IMEModeChange:
                case Keys.Select:
                case Keys.Print:
                case Keys.Execute:
                case Keys.Help:
                case (Keys)0x3A:
                case (Keys)0x3B:
                case (Keys)0x3C:
                case (Keys)0x3D:
                case (Keys)0x3E:
                case (Keys)0x3F:
                case Keys.Control:
                case Keys.LWin:
                case Keys.RWin:
                case Keys.Apps:
                case (Keys)0x5E:
                case Keys.Sleep:
                case Keys.Separator:
                case Keys.F13:
                case Keys.F14:
                case Keys.F15:
                case Keys.F16:
                case Keys.F17:
                case Keys.F18:
                case Keys.F19:
                case Keys.F20:
                case Keys.F21:
                case Keys.F22:
                case Keys.F23:
                case Keys.F24:
                case (Keys)0x88:
                case (Keys)0x89:
                case (Keys)0x8A:
                case (Keys)0x8B:
                case (Keys)0x8C:
                case (Keys)0x8D:
                case (Keys)0x8E:
                case (Keys)0x8F:

                // Oemplus and OemPipe also produce nothing, so these two keys send no bytes even
                // though neighbouring punctuation keys such as OemMinus do.
                case Keys.Oemplus:
                case Keys.OemPipe:
                    break;
            }

            // A fresh list on each call, so the caller can keep or change it without affecting
            // later calls.
            return result;
        }
    }
}
