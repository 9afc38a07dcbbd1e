/*
 * Contract for a named output writer that stores 16-bit opcodes to a file.
 */
using System;
using System.Collections.Generic;

namespace ucore_assembler_library
{
    public interface ISave
    {
        string name();
        bool enable { get; set; }
        bool save(string fileName, List<IOpcode<UInt16>> opcodes, UInt32 length);
        bool supportLength();
    }
}
