/*
 * Holds frame rate plus current and peak MIPS figures; clear zeroes all three.
 */
namespace ucore_emulator.common
{
    public class performaceInformations
    {
        public double fps;
        public double currentMips;
        public double maxMips;

        public void clear()
        {
            fps = currentMips = maxMips = 0;
        }
    }
}
