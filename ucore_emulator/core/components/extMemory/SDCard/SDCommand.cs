/*
 * Carries one command from the controller to the card: the command index, the 32-bit argument
 * built from two register writes, and the resive136 flag taken from bit 10.
 */
namespace ucore_emulator.core.components.extMemory.SDCard
{
    // ------------------------------------------------------------------------
    // SDCommand
    // ------------------------------------------------------------------------
    public class SDCommand
    {
        public ushort cmd;
        public uint param;
        public bool resive136;

        public SDCommand(ushort icmd, uint iparam, bool iresive136)
        {
            cmd = icmd;
            param = iparam;
            resive136 = iresive136;
        }
    }
}
