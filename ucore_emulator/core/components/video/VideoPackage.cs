/*
 * Holds default video timing values, a screen size record, and a video component that counts beam
 * position and renders frames from bus memory. VideoComponent copies the defaults into public
 * fields, which callers may overwrite. step() advances the horizontal and vertical counters. It
 * also latches pvcountHit when the vertical counter reaches PVCOUNT. renderFrame() works
 * separately from step(): it walks memory from MEM_STARTADR and turns words into 32-bit pixels in
 * m_screenBuffer, following MEM_MODE. After each frame, whether rendered or blanked, the component
 * calls verticalBlank on the IVideoEvent it was given.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using ucore_emulator.core.components;

namespace ucore_emulator.core.components.video
{
    /// <summary>
    /// Default register values, copied into the public fields of each new VideoComponent by its
    /// field initializers.
    /// </summary>
    public class videoPackage
    {
        public const int HSYNC_default = 151;
        public const int HSTART_default = 383;
        public const int HMEMSTART_default = 381;
        public const int HSTOP_default = 1823;
        public const int HTOTAL_default = 1903;
        public const int VSYNC_default = 2;
        public const int VSTART_default = 30;
        public const int VSTOP_default = 930;
        public const int VTOTAL_default = 931;
        public const int HLOADSTART_default = 8;
        public const int HLOADSTOP_default = 368;
        public const int VLOADSTART_default = 30;
        public const int VLOADSTOP_default = 930;
        public const int VLOADNEXT_default = 4;
        public const uint MEM_STARTADR_default = 0xF0000000;
        public const uint MEM_LINEOFFSET_default = 0x0;
        public const ushort MEM_MODE_default = 1;
        public const uint lc_add_default = 0x00400000;
        public const uint lc_start_default = 0x0;
    }

    /// <summary>
    /// Screen size and scale; the constructor sets 1440 by 900 at 0.5. VideoComponent uses width
    /// times height only in its own constructor, to size its pixel buffer.
    /// </summary>
    public class screenDefinitons
    {
        int m_width;
        int m_height;
        float m_scale;

        public screenDefinitons()
        {
            width = 1440;
            height = 900;
            scale = 0.5f;
        }
        public int width
        {
            get { return m_width; }
            set { m_width = value; }
        }
        public int height
        {
            get { return m_height; }
            set { m_height = value; }
        }
        public float scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }
    }


    /// <summary>
    /// Timing counters advanced by step() and a frame renderer, renderFrame(), that reads pixels from the
    /// external bus into a flat buffer.
    /// </summary>
    public class VideoComponent : IClocked
    {
        IVideoEvent m_videoEvents;
        screenDefinitons m_screenDefinitons = new screenDefinitons();
        ext_bus m_extBus;
        /// <summary>
        /// Read only by renderFrame: when false, the frame is cleared to zero and the bus is not
        /// read.
        /// </summary>
        bool m_videoEnabled = true;

        public int HSYNC = videoPackage.HSYNC_default;
        public int HSTART = videoPackage.HSTART_default;
        public int HMEMSTART = videoPackage.HMEMSTART_default;
        public int HSTOP = videoPackage.HSTOP_default;
        public int HTOTAL = videoPackage.HTOTAL_default;
        public int VSYNC = videoPackage.VSYNC_default;
        public int VSTART = videoPackage.VSTART_default;
        public int VSTOP = videoPackage.VSTOP_default;
        public int VTOTAL = videoPackage.VTOTAL_default;
        public int HLOADSTART = videoPackage.HLOADSTART_default;
        public int HLOADSTOP = videoPackage.HLOADSTOP_default;
        public int VLOADSTART = videoPackage.VLOADSTART_default;
        public int VLOADSTOP = videoPackage.VLOADSTOP_default;
        public int VLOADNEXT = videoPackage.VLOADNEXT_default;

        /// <summary>
        /// Bus address of the first pixel word; renderFrame adds its running offset adru to it.
        /// </summary>
        public uint MEM_STARTADR = videoPackage.MEM_STARTADR_default;
        /// <summary>
        /// Pixel format selector for renderFrame: 0 gives one pixel per word, 1 to 3 give two
        /// pixels per word.
        /// </summary>
        public ushort MEM_MODE = videoPackage.MEM_MODE_default;
        public uint lc_add = videoPackage.lc_add_default;


        uint[] m_lineCache = new uint[4096];
        public uint lc_q = 0;
        public uint lc_q_next = 0;

        /// <summary>
        /// Extra address step added after each rendered row, on top of the 2 added per word read.
        /// </summary>
        public uint MEM_LINEOFFSET = videoPackage.MEM_LINEOFFSET_default;
        public uint lc_start = videoPackage.lc_start_default;
        uint[] m_screenBuffer;

        /// <summary>
        /// Set by step() when the vertical counter matches PVCOUNT; it stays set until PVCOUNT is
        /// written again.
        /// </summary>
        public Boolean pvcountHit = false;

        public VideoComponent(IVideoEvent videoEvents, ext_bus extBus)
        {
            m_videoEvents = videoEvents;
            // Sized from the default 1440 by 900 screen, 1,296,000 entries, while renderFrame
            // fills only visibleWidth() times visibleHeight() of them.
            m_screenBuffer = new uint[m_screenDefinitons.width * m_screenDefinitons.height];
            m_extBus = extBus;
            m_videoEnabled = true;
        }

        public void enableVideo(Boolean enable)
        {
            m_videoEnabled = enable;
        }

        /// <summary>
        /// Replacing this object does not resize m_screenBuffer, which keeps the size set in the
        /// constructor.
        /// </summary>
        public screenDefinitons screenDefinitons
        {
            set { m_screenDefinitons = value; }
            get { return m_screenDefinitons; }
        }

        /// <summary>
        /// Visible pixels per line: the HSTART to HSTOP span, times the bits of lc_add above bit
        /// 16, divided by 256. Defaults: 1823 - 383 = 1440, 0x00400000 &gt;&gt; 16 = 64, 1440 * 64
        /// / 256 = 360.
        /// </summary>
        public int visibleWidth()
        {
            return ((HSTOP - HSTART) * ((int)lc_add >> 16)) / 256;
        }
        /// <summary>
        /// Visible lines: the VSTART to VSTOP span divided by VLOADNEXT. Defaults: (930 - 30) / 4 =
        /// 225. A VLOADNEXT of zero throws DivideByZeroException.
        /// </summary>
        public int visibleHeight()
        {
            return (VSTOP - VSTART) / VLOADNEXT;
        }


        public int vblank_v
        {
            set { m_vblank_v = value; }
        }

        public int vblank_h
        {
            set { m_vblank_h = value; }
        }

        public void reset()
        {
        }


        /// <summary>
        /// The buffer uses visibleWidth() as its row stride, so width times height must fit in
        /// m_screenBuffer or indexing throws. The defaults give 360 * 225 = 81,000 pixels.
        /// </summary>
        public void renderFrame()
        {

            // Offset from MEM_STARTADR that keeps growing across rows, so rows sit back to back in
            // memory unless MEM_LINEOFFSET adds a gap.
            uint adru = 0;
            uint d0;
            uint mix;

            int width = visibleWidth();
            int height = visibleHeight();

            if (!m_videoEnabled)
            {
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        m_screenBuffer[i + j * width] = 0;
                    }
                }
            }
            else
            {
                for (int j = 0; j < height; j++)
                {
                    // i advances inside the switch by one or two per word, while adru advances by
                    // 2 per word read.
                    for (int i = 0; i < width; adru += 2)
                    {
                        m_extBus.read(adru + MEM_STARTADR, out d0);
                        // Any MEM_MODE other than 0 to 3 draws one black pixel per word.
                        switch (MEM_MODE)
                        {
                            case 0:
                                m_screenBuffer[i++ + j * width] = d0;
                                break;
                            // Two 5-6-5 pixels per word, upper half first; each channel moves to
                            // the top bits of its byte in a 0x00RRGGBB value. Example: 0xF800001F
                            // gives 0x00F80000, then 0x000000F8.
                            case 1:
                                mix = 0;
                                mix |= ((d0 >> 27) & 0b11111) << 19;
                                mix |= ((d0 >> 21) & 0b111111) << 10;
                                mix |= ((d0 >> 16) & 0b11111) << 3;
                                m_screenBuffer[i++ + j * width] = mix;
                                mix = 0;
                                mix |= ((d0 >> 11) & 0b11111) << 19;
                                mix |= ((d0 >> 5) & 0b111111) << 10;
                                mix |= ((d0) & 0b11111) << 3;
                                m_screenBuffer[i++ + j * width] = mix;
                                break;
                            // Two 5-5-5 pixels per word. Bits 31 and 15 are ignored, and each
                            // 5-bit channel lands in the top five bits of its byte.
                            case 2:
                                mix = 0;
                                mix |= ((d0 >> 26) & 0b11111) << 19;
                                mix |= ((d0 >> 21) & 0b11111) << 11;
                                mix |= ((d0 >> 16) & 0b11111) << 3;
                                m_screenBuffer[i++ + j * width] = mix;
                                mix = 0;
                                mix |= ((d0 >> 10) & 0b11111) << 19;
                                mix |= ((d0 >> 5) & 0b11111) << 11;
                                mix |= ((d0) & 0b11111) << 3;
                                m_screenBuffer[i++ + j * width] = mix;
                                break;
                            // Two 4-4-4 pixels per word, from bits 27..16 and 11..0. Each nibble
                            // becomes the high nibble of its byte, so a low half of 0x0F00 gives
                            // 0x00F00000.
                            case 3:
                                mix = 0;
                                mix |= ((d0 >> 24) & 0b1111) << 20;
                                mix |= ((d0 >> 20) & 0b1111) << 12;
                                mix |= ((d0 >> 16) & 0b1111) << 4;
                                m_screenBuffer[i++ + j * width] = mix;
                                mix = 0;
                                mix |= ((d0 >> 8) & 0b1111) << 20;
                                mix |= ((d0 >> 4) & 0b1111) << 12;
                                mix |= ((d0) & 0b1111) << 4;
                                m_screenBuffer[i++ + j * width] = mix;
                                break;
                            default:
                                m_screenBuffer[i++ + j * width] = 0;
                                break;
                        }
                    }
                    // Applied once per row, after that row's words; with the default of 0, rows
                    // follow each other directly.
                    adru += MEM_LINEOFFSET;
                }
            }
            // Called after both branches, so there is one call per renderFrame even with video
            // disabled.
            m_videoEvents.verticalBlank();

            
        }

        ushort m_pvcount = 0;
        /// <summary>
        /// Writing a target line re-arms the comparison by clearing pvcountHit.
        /// </summary>
        public ushort PVCOUNT
        {
            set { m_pvcount = value; pvcountHit = false; }
            get { return m_pvcount; }
        }

        /// <summary>
        /// Advances one position per call. hcount runs from 0 to HTOTAL inclusive, so a line takes
        /// HTOTAL + 1 calls (1904 by default); vcount runs from 0 to VTOTAL inclusive (932 lines by
        /// default). The PVCOUNT check runs only on the call that ends a line, against the new
        /// vcount.
        /// </summary>
        public void step()
        {
            if (m_hcount < HTOTAL)
            {
                m_hcount++;
            }
            else
            {
                if (m_vcount < VTOTAL)
                {
                    m_vcount++;
                }
                else
                {
                    m_vcount = 0;
                }

                if (!pvcountHit && m_pvcount == m_vcount)
                {
                    pvcountHit = true;
                }

                m_hcount = 0;
            }
        }

        /// <summary>
        /// Returns the live array, not a copy; it changes as soon as renderFrame runs again.
        /// </summary>
        internal uint[] getScreenBuffer()
        {
            return m_screenBuffer;
        }

        private int m_vblank_v;
        private int m_vblank_h;

        /// <summary>
        /// Public and writable, so code outside can move the vertical position; step() only
        /// increments it or wraps it to 0.
        /// </summary>
        public int m_vcount = 0;

        public int vcount
        {
            get { return m_vcount; }
        }

        public int m_hcount = 0;

        public int hcount
        {
            get { return m_hcount; }
        }
    }
}
