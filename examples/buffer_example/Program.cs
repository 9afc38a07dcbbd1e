using System;
using RAWEdit;

// Named blocks of raw bytes kept in a buffer.
class Program
{
    static void Main()
    {
        var buffer = new RAWEdit.Buffer();
        buffer.add(new BufferEntry("boot", new byte[] { 0xEB, 0x3C, 0x90 }));
        buffer.add(new BufferEntry("fat", new byte[512]));
        buffer.remove("fat");
        foreach (var entry in buffer.entrys)
            Console.WriteLine("{0}: {1}", entry.name, BitConverter.ToString(entry.data));
    }
}
