/*
 * Sends a GN Protocol command packet with command 13 to the given address. Its 8-byte payload
 * carries GENERIC_CMD_ID, the flags byte and btAddress, and the call waits for the response
 * without inspecting it.
 */
using System;
using GnProtocol;

namespace FenteVel
{
    public static class GnpDeviceConnectAddr
    {
        public static void Write(IGnProtocol gnProtocol, byte gnpDestinationAddress, byte[] btAddress, byte flags)
        {
            const byte GENERIC_CMD_ID = 36;
            GnpPacket reqPacket = new GnpPacket
                                      {
                                          DestinationAddress = gnpDestinationAddress,
                                          Type = GnpPacket.PacketType.Command,
                                          Command = 13,
                                          Data = new byte[8]
                                      };


            reqPacket.Data[0] = GENERIC_CMD_ID;
            reqPacket.Data[1] = flags;
            // btAddress fills bytes 2 onward. More than 6 bytes makes Array.Copy throw, and fewer
            // leave the trailing bytes zero.
            Array.Copy(btAddress, 0, reqPacket.Data, 2, btAddress.Length);

            gnProtocol.SendGnProtocolPacketAndWaitForResponse(reqPacket);
        }
    }
}
