/*
 * Requests the GNP_IDENT_PID identity item from a GN Protocol address and returns it as an integer
 * built from two response bytes.
 */
using GnProtocol;

namespace FenteVel
{
    public static class GnpIdentPid
    {
        public static int Read(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            const byte GNP_IDENT = 2;
            const byte GNP_IDENT_PID = 17;
            GnpPacket reqPacket = new GnpPacket
                                      {
                                          Command = GNP_IDENT,
                                          DestinationAddress = gnDestinationAddress,
                                          Type = GnpPacket.PacketType.Request,
                                          Data = new byte[] {GNP_IDENT_PID}
                                      };

            GnpPacket resPacket =
                gnProtocol.SendGnProtocolPacketAndWaitForResponse(reqPacket);
            // The value is little-endian: Data[1]=0x34 and Data[2]=0x12 give 0x1234. Data[0] is
            // not read.
            return resPacket.Data[1] + (256*resPacket.Data[2]);
        }
    }
}
