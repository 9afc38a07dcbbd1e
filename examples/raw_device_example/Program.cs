using System;
using System.IO;
using raw_device_io;

// Lists the fixed and removable drives, then writes a block to an image file and reads it back.
class Program
{
    static void Main(string[] args)
    {
        var access = new raw_device_access();
        foreach (var drive in access.getDevices(DriveType.Fixed, DriveType.Removable))
            Console.WriteLine("drive {0} ({1})", drive.Name, drive.DriveType);

        string image = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "sdcard.img");
        if (!File.Exists(image))
            File.WriteAllBytes(image, new byte[4096]);
        access.writeToDevice(image, 512, 4, new byte[] { 0x12, 0x34, 0x56, 0x78 }, true);
        Console.WriteLine("{0} at 512: {1}", image, BitConverter.ToString(access.readFromDevice(image, 512, 4)));
    }
}
