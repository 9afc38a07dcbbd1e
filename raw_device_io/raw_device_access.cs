using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace raw_device_io
{

    public class raw_device_access
    {
        /// <summary>
        /// With no buffering, Windows requires the start offset and length of every read or write
        /// to be whole multiples of the device's sector size, or the call fails.
        /// </summary>
        const int FILE_FLAG_NO_BUFFERING = 0x20000000;
        const int FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000;

        #region Windows Header references and Managed Structures
        // Device manipulation
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr CreateFile(string fileName,
            [MarshalAs(UnmanagedType.U4)] int desiredAccess,
            [MarshalAs(UnmanagedType.U4)] FileShare shareMode,
            IntPtr securityAttrs,
            [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] int flagsAndAttributes,
            IntPtr templateFile);
        #endregion

        /// <summary>
        /// Poll for devices which have specified drive type.
        /// </summary>
        /// <param name="deviceFilter">Filter output to only these drive type(s).</param>
        /// <returns>List of devices matching drive type(s).</returns>
        public List<DriveInfo> getDevices(params DriveType[] deviceFilter)
        {
            List<DriveInfo> matchingDevices = new List<DriveInfo>();

            // Only drives whose type is listed in the filter are kept. An empty filter gives an
            // empty list.
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                bool matched = false;

                // Pull out only the devices with the selected types
                foreach (DriveType t in deviceFilter)
                {
                    if (t == d.DriveType)
                    {
                        matched = true;
                        break;
                    }
                }

                if (matched)
                {
                    matchingDevices.Add(d);
                }
            }

            return matchingDevices; // We're done, return
        }

        #region Devices IO methods
        /// <summary>
        /// Reads a byte[] from a device. We do this through directly capturing
        /// the device's raw content (through P/Invoke calls)
        /// </summary>
        /// <param name="deviceName">The device to read from.</param>
        /// <param name="readStart">The byte at which to start reading.</param>
        /// <param name="readLength">The total length of data to read.</param>
        /// <returns>bytes as a byte array</returns>
        public byte[] readFromDevice(string deviceName, int readStart, int readLength)
        {
            byte[] byteBuf = new byte[readLength];
            try
            {
                // The "\\.\" prefix opens the volume itself rather than a path on it, and the
                // trailing backslash is trimmed, so a DriveInfo name such as "E:\" becomes
                // "\\.\E:".
                string deviceRef = string.Format("\\\\.\\{0}", deviceName.TrimEnd(new[] { '\\' }));
                IntPtr device = CreateFile(deviceRef,
                    (int)FileAccess.Read,
                    FileShare.ReadWrite,
                    IntPtr.Zero,
                    FileMode.Open,
                    FILE_FLAG_NO_BUFFERING | FILE_FLAG_SEQUENTIAL_SCAN,
                    IntPtr.Zero);

                // The SafeFileHandle owns the raw handle, so closing the stream also closes the
                // device.
                SafeFileHandle dHandle = new SafeFileHandle(device, true);

                if (!dHandle.IsInvalid)
                {
                    // The stream buffer is sized to the whole request, so a single read reaches
                    // the device. The using block closes the stream, and with it the device, when
                    // a seek or read throws.
                    using (FileStream fStream = new FileStream(dHandle,
                        FileAccess.Read, readLength, false))
                    {
                        fStream.Seek(readStart, SeekOrigin.Begin);

                        // A device that returns fewer bytes than asked for is an error, not zeros.
                        if (fStream.Read(byteBuf, 0, byteBuf.Length) < byteBuf.Length)
                        {
                            throw new EndOfStreamException("the device returned fewer bytes than requested");
                        }

                        fStream.Close();
                    }
                }
                else
                {
                    try
                    {
                        // Throwing and catching here turns the Win32 error code from the failed
                        // open into readable message text.
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    catch (Exception Ex)
                    {
                        throw new Exception("Failed to open device, " + 
                            "reason = " + Ex.Message + "\n");
                    }
                }
            }
            catch (Exception Ex)
            {
                // Every failure is wrapped again, so an open failure reads "Read error, reason =
                // Failed to open device, reason = ...".
                throw new Exception("Read error, reason = " + Ex.Message + "\n");
            }
            return byteBuf;
        }

        /// <summary>
        /// Writes a byte[] to a device. 
        /// </summary>
        /// <param name="deviceName">The device to write to.</param>
        /// <param name="writeStart">The byte at which to start writing.</param>
        /// <param name="writeLength">The total length of the data to be written.</param>
        /// <param name="wBytes">The data to write.</param>
        /// <param name="swapBytes">Should the bytes to be written be swapped?</param>
        public void writeToDevice(string deviceName, int writeStart,
            int writeLength, byte[] wBytes, bool swapBytes)
        {
            try
            {
                // The pairs are swapped in place, so the caller's array is changed too. For
                // example, bytes 0x12 0x34 are written as 0x34 0x12.
                if (swapBytes)
                {
                    // Swap each pair of bytes so that 16-bit words are written
                    // in the byte order the device expects.
                    for (int i = 0; i < writeLength; i += 2)
                    {
                        byte swapByte = wBytes[i];
                        wBytes[i] = wBytes[i + 1];
                        wBytes[i + 1] = swapByte;
                    }
                }

                string deviceRef = string.Format("\\\\.\\{0}", deviceName.TrimEnd(new[] { '\\' }));
                IntPtr device = CreateFile(deviceRef,
                    (int)FileAccess.Write,
                    FileShare.ReadWrite,
                    IntPtr.Zero,
                    FileMode.Open,
                    FILE_FLAG_NO_BUFFERING | FILE_FLAG_SEQUENTIAL_SCAN,
                    IntPtr.Zero);

                // The SafeFileHandle owns the raw handle, so closing the stream also closes the
                // device.
                SafeFileHandle dHandle = new SafeFileHandle(device, true);

                if (!dHandle.IsInvalid)
                {
                    using (FileStream fStream = new FileStream(dHandle,
                        FileAccess.Write, writeLength, false))
                    {
                        fStream.Seek(writeStart, SeekOrigin.Begin);
                        fStream.Write(wBytes, 0, writeLength);
                        // Flush sends the buffered data to the device before the handle is closed.
                        fStream.Flush();
                        fStream.Close();
                    }
                }
                else
                {
                    try
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    catch (Exception Ex)
                    {
                        throw new Exception("Failed to open device, " + 
                            "reason = " + Ex.Message + "\n");
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Write error (Code " +
                    Marshal.GetLastWin32Error() + "), " +
                    "reason = " + Ex.Message + "\nTry to clear device first!\n");
            }
        }
        #endregion
    }
}
