/*
 * Tests raw_device_access with ordinary temporary files standing in for devices. Each test makes a
 * fresh 2048-byte image in which every byte holds its own offset modulo 256, so the expected
 * result of a read is known from the offset alone. The tests cover choosing drives by type,
 * reading at an offset, writing with and without byte swapping, and the exception messages for a
 * path that cannot be opened.
 */
using System;
using System.IO;
using System.Linq;
using raw_device_io;
using Xunit;

namespace raw_device_io_tests
{
    public class RawDeviceAccessTests
    {
        static string Image()
        {
            string file = Path.GetTempFileName();
            // Byte i holds i mod 256, so 16 bytes read at offset 512 should be 0 to 15.
            File.WriteAllBytes(file, Enumerable.Range(0, 2048).Select(i => (byte)i).ToArray());
            return file;
        }

        [Fact]
        public void GetDevicesKeepsTheGivenTypes()
        {
            var access = new raw_device_access();
            // With no types given the list is empty; with every DriveType value it holds every
            // drive.
            Assert.Empty(access.getDevices());
            var all = (DriveType[])Enum.GetValues(typeof(DriveType));
            Assert.Equal(DriveInfo.GetDrives().Length, access.getDevices(all).Count);
            var type = DriveInfo.GetDrives()[0].DriveType;
            Assert.All(access.getDevices(type), d => Assert.Equal(type, d.DriveType));
        }

        [Fact]
        public void ReadsBytesAtTheOffset()
        {
            Assert.Equal(Enumerable.Range(512, 16).Select(i => (byte)i), new raw_device_access().readFromDevice(Image(), 512, 16));
        }

        [Fact]
        public void WritesBytesSwappedWhenAsked()
        {
            string image = Image();
            var access = new raw_device_access();
            access.writeToDevice(image, 1024, 4, new byte[] { 1, 2, 3, 4 }, false);
            // With the swap flag set, the bytes are written in swapped pairs: 1,2,3,4 reads back
            // as 2,1,4,3.
            access.writeToDevice(image, 1028, 4, new byte[] { 1, 2, 3, 4 }, true);
            // only writeLength bytes of the array reach the device
            access.writeToDevice(image, 1032, 1, new byte[] { 7, 7 }, false);
            // The last byte, at offset 1033, was not written and keeps its original value of 1033
            // mod 256 = 9.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 2, 1, 4, 3, 7, 9 }, access.readFromDevice(image, 1024, 10));
        }

        [Fact]
        public void UnopenableDeviceGivesTheOpenError()
        {
            var access = new raw_device_access();
            // Both calls throw a plain Exception; the write message wraps the open error after an
            // error code.
            Assert.StartsWith("Read error, reason = Failed to open device, reason = ", Assert.Throws<Exception>(() => access.readFromDevice("/nonexistent/disk", 0, 512)).Message);
            var write = Assert.Throws<Exception>(() => access.writeToDevice("/nonexistent/disk", 0, 2, new byte[2], false)).Message;
            Assert.StartsWith("Write error (Code ", write);
            Assert.Contains("reason = Failed to open device, reason = ", write);
        }
    }
}
