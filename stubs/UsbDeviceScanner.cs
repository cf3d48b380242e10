// Stand-in for the vendor's USB device scanner: the attached USB devices are the records of an XML
// device file (USB_DEVICES_FILE, else devices.xml in the program's folder), read afresh on each call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UsbDeviceInfo;

namespace UsbDeviceScanner
{
    public static class UsbDeviceScanner
    {
        public const int FenlarioVendorId = 0x0B0E;

        public static List<UsbHidDeviceInfo> GetAttachedUsbDevices(int vendorId)
        {
            var devices = new List<UsbHidDeviceInfo>();
            foreach (var record in DeviceFile.AttachedDevices().Where(d => DeviceFile.Hex(d, "vendorId") == vendorId))
            {
                var path = (string)record.Attribute("path");
                var info = new UsbHidDeviceInfo(vendorId, DeviceFile.CurrentProductId(record), (string)record.Attribute("name"),
                                                (string)record.Attribute("firmwareVersion"), (string)record.Attribute("serialNumber"), path);
                info.AddTopLevelCollection(new UsbHidDeviceInterfaceInfo(path));
                devices.Add(info);
            }
            return devices;
        }
    }

    /// <summary>
    /// The device file: one Device element a USB device, found by its path; changes are written back.
    /// </summary>
    internal static class DeviceFile
    {
        private static readonly object fileLock = new object();

        private static string FileName
        {
            get
            {
                return Environment.GetEnvironmentVariable("USB_DEVICES_FILE") ??
                       Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.xml");
            }
        }

        private static XDocument Load()
        {
            lock (fileLock)
            {
                return XDocument.Load(FileName);
            }
        }

        internal static IEnumerable<XElement> AttachedDevices()
        {
            return Load().Root.Elements("Device").Where(d => (string)d.Attribute("attached") != "false");
        }

        /// <summary>The attached device with this path, or null when it is gone.</summary>
        internal static XElement Device(string path)
        {
            return AttachedDevices().FirstOrDefault(d => (string)d.Attribute("path") == path);
        }

        /// <summary>Changes the record of an attached device and saves the file.</summary>
        internal static void Change(string path, Action<XElement> change)
        {
            lock (fileLock)
            {
                var document = XDocument.Load(FileName);
                var record = document.Root.Elements("Device").First(d => (string)d.Attribute("path") == path && (string)d.Attribute("attached") != "false");
                change(record);
                document.Save(FileName);
            }
        }

        /// <summary>The attached device with this path when it answers GN protocol (not in update mode), else null.</summary>
        internal static XElement AnsweringGnProtocol(string path)
        {
            var record = Device(path);
            return record != null && Flag(record, "gnProtocol") && !InUpdateMode(record) ? record : null;
        }

        internal static bool InUpdateMode(XElement record)
        {
            return (string)record.Attribute("mode") == "update";
        }

        internal static int CurrentProductId(XElement record)
        {
            return Hex(record, InUpdateMode(record) ? "dfuProductId" : "productId");
        }

        internal static string Text(XElement record, string name)
        {
            var attribute = record.Attribute(name);
            if (attribute == null)
            {
                throw new InvalidOperationException(string.Format("Device does not answer '{0}'", name));
            }
            return attribute.Value;
        }

        internal static int Hex(XElement record, string name)
        {
            return int.Parse(Text(record, name), NumberStyles.HexNumber);
        }

        internal static int Number(XElement record, string name)
        {
            return int.Parse(Text(record, name));
        }

        internal static bool Flag(XElement record, string name)
        {
            return (string)record.Attribute(name) == "true";
        }

        /// <summary>The headset a dongle's GN protocol address 4 reaches: the one it is connected to.</summary>
        internal static XElement ConnectedHeadset(XElement dongle)
        {
            var headset = Headset(dongle, Text(dongle, "connected"));
            if (headset == null)
            {
                throw new InvalidOperationException("The dongle is connected to no paired headset");
            }
            return headset;
        }

        /// <summary>The dongle's paired headset with this Bluetooth address, or null.</summary>
        internal static XElement Headset(XElement dongle, string btAddress)
        {
            return dongle.Elements("Headset").FirstOrDefault(h => (string)h.Attribute("btAddress") == btAddress);
        }
    }
}
