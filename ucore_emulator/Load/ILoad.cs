/*
 * Contract for loaders that put a file at a path into memory and return a bool plus the length
 * through an out parameter.
 */
using ucore_emulator.core.components.memory;
using xcore_tools;

namespace ucore_emulator.Load {
    public interface ILoad {
        string name();
        bool load(IPrint printInterface, string path, IMemIO mem, out int length, bool byteSwap);
    }
}
