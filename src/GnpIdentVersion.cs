/*
 * Reads the GNP_IDENT_VERSION identity item from a GN Protocol address as ASCII text.
 */
using System.Text;
using GnProtocol;

namespace FenteVel
{
    public static class GnpIdentVersion
    {
        public static string Read(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            const byte GNP_IDENT = 2;
            const byte GNP_IDENT_VERSION = 3;

            GnpPacket reqPacket = new GnpPacket
                                      {
                                          Command = GNP_IDENT,
                                          DestinationAddress = gnDestinationAddress,
                                          Type = GnpPacket.PacketType.Request,
                                          Data = new byte[] {GNP_IDENT_VERSION}
                                      };

            GnpPacket resPacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(reqPacket);

            // Data[1] is the length of the text that starts at Data[2]. A null payload, or one of
            // two bytes or fewer, yields an empty string instead.
            return resPacket.Data != null && resPacket.Data.Length > 2
                       ? Encoding.ASCII.GetString(resPacket.Data, 2, resPacket.Data[1])
                       : string.Empty;
        }
    }
}
