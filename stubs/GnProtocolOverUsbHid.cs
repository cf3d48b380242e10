// Stand-in for GN protocol over USB HID: answers from the device file's record. Address 1 is the
// device itself, address 4 the headset that a dongle is connected to.
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GnProtocol;
using UsbDeviceScanner;
using UsbHidDeviceInterface;

namespace GnProtocolOverUsbHid
{
    public class GnProtocolOverUsbHid : IGnProtocol, IDisposable
    {
        private const byte GNP_IDENT = 2;
        private const byte GNP_GENERIC = 13;
        private const byte GENERIC_CMD_CONNECT_ADDR = 36;

        private readonly string devicePath;

        public GnProtocolOverUsbHid(IUsbHidDevice device)
        {
            devicePath = device.TopLevelCollections.First().DevicePath;
        }

        public GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket request)
        {
            var device = DeviceFile.AnsweringGnProtocol(devicePath);
            if (device == null)
            {
                throw new InvalidOperationException("No GN protocol answer from the device");
            }

            if (request.Command == GNP_GENERIC && request.Type == GnpPacket.PacketType.Command && request.Data[0] == GENERIC_CMD_CONNECT_ADDR)
            {
                var btAddress = string.Concat(request.Data.Skip(2).Take(6).Select(b => b.ToString("X2")));
                DeviceFile.Change(devicePath, record => record.SetAttributeValue("connected", btAddress));
                return Response(request, new[] { GENERIC_CMD_CONNECT_ADDR });
            }
            if (request.Command != GNP_IDENT || request.Type != GnpPacket.PacketType.Request)
            {
                throw new NotSupportedException("Unsupported GN protocol request " + request.Command);
            }

            XElement target;
            switch (request.DestinationAddress)
            {
                case 1:
                    target = device;
                    break;
                case 4:
                    target = DeviceFile.ConnectedHeadset(device);
                    break;
                default:
                    throw new InvalidOperationException("Nothing answers at GN protocol address " + request.DestinationAddress);
            }

            byte subCommand = request.Data[0];
            switch (subCommand)
            {
                case 0:
                    return Response(request, Counted(subCommand, Encoding.UTF8.GetBytes(DeviceFile.Text(target, "name"))));
                case 3:
                    return Response(request, Counted(subCommand, Encoding.ASCII.GetBytes(DeviceFile.Text(target, "firmwareVersion"))));
                case 17:
                    return Response(request, Word(subCommand, DeviceFile.Hex(target, target.Attribute("realProductId") != null ? "realProductId" : "productId")));
                case 18:
                    return Response(request, new[] { subCommand, (byte)DeviceFile.Number(target, "hwId"), (byte)DeviceFile.Number(target, "cfgId") });
                case 19:
                    return Response(request, Word(subCommand, DeviceFile.Hex(target, "dfuProductId")));
                case 20:
                    var protocols = DeviceFile.Text(target, "fwuProtocols").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return Response(request, new[] { subCommand }.Concat(protocols.Select(byte.Parse)).ToArray());
                default:
                    throw new NotSupportedException("Unsupported GN protocol IDENT request " + subCommand);
            }
        }

        private static byte[] Counted(byte subCommand, byte[] text)
        {
            return new[] { subCommand, (byte)text.Length }.Concat(text).ToArray();
        }

        private static byte[] Word(byte subCommand, int value)
        {
            return new[] { subCommand, (byte)(value & 0xFF), (byte)(value >> 8) };
        }

        private static GnpPacket Response(GnpPacket request, byte[] data)
        {
            return new GnpPacket { DestinationAddress = request.DestinationAddress, Type = GnpPacket.PacketType.Response, Command = request.Command, Data = data };
        }

        void IDisposable.Dispose()
        {
        }
    }
}
