/*
 * Contract for one assembled entry: parse_check takes a source Line, generate yields a T, and
 * binary entries carry their own word block.
 */
using System;
using xcore_tools.Data;

namespace ucore_assembler_library
{
    public interface IOpcode<T>
    {
        bool parse_check(Line currentLine);
        T generate();
        string trace(bool longFormat=true);
        Labels labelDictonary { get; set; }
        bool noData();
        bool checkResolveImm();
        UInt32 pc { get; set; }
        bool isBinary { get; }
        UInt32 lengthBinary { get; }
        UInt16[] dataBinary { get; }
    }
}
