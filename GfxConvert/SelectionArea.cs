using System.Windows.Forms;

namespace GfxConvert
{
    public class SelectionArea
    {
        /// <summary>
        /// Assigns the default 16-by-16 area at the origin, then sends exactly one change
        /// notification; iChanged must be non-null because changed() is called on it directly.
        /// </summary>
        public SelectionArea(ISelectionAreaChange iChanged)
        {
            // Clearing the listener first keeps the four assignments in set from notifying before
            // construction finishes.
            m_iChanged = null;
            set(0,0,16,16);
            m_iChanged = iChanged;
            m_iChanged.changed();
        }
        /// <summary>
        /// Each assignment goes through a property setter, so a listener gets four separate
        /// changed() calls and can observe partly updated values in between.
        /// </summary>
        public void set(int ix, int iy, int iw, int ih)
        {
            x = ix;
            y = iy;
            w = iw;
            h = ih;
        }
        public void get(out int ix, out int iy, out int iw, out int ih)
        {
            ix = x;
            iy = y;
            iw = w;
            ih = h;
        }
        /// <summary>
        /// Multiplies each value by scale; for example, scale 2 with x = 3 and w = 16 gives ix = 6
        /// and iw = 32.
        /// </summary>
        public void get(float scale, out float ix, out float iy, out float iw, out float ih)
        {
            ix = scale * x;
            iy = scale * y;
            iw = scale * w;
            ih = scale * h;
        }
        public int x { get { return m_x; } set { m_x = value; if (m_iChanged != null) { m_iChanged.changed(); } } }
        public int y { get { return m_y; } set { m_y = value; if (m_iChanged != null) { m_iChanged.changed(); } } }
        public int w { get { return m_w; } set { m_w = value; if (m_iChanged != null) { m_iChanged.changed(); } } }
        public int h { get { return m_h; } set { m_h = value; if (m_iChanged != null) { m_iChanged.changed(); } } }
        private int m_x;
        private int m_y;
        private int m_w;
        private int m_h;
        private ISelectionAreaChange m_iChanged;
    }
}
