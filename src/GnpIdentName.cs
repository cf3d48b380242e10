/*
 * Reads the GNP_IDENT_NAME identity item from a GN Protocol address and decodes it as UTF-8 text.
 */
using System.Text;
using GnProtocol;

namespace FenteVel
{
    public static class GnpIdentName
    {
        public static string Read(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            const byte GNP_IDENT = 2;
            const byte GNP_IDENT_NAME = 0;

            var reqPacket = new GnpPacket
                                {
                                    Command = GNP_IDENT,
                                    DestinationAddress = gnDestinationAddress,
                                    Type = GnpPacket.PacketType.Request,
                                    Data = new byte[] { GNP_IDENT_NAME }
                                };

            GnpPacket resPacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(reqPacket);
            // Data[1] holds the byte length, and the text starts at Data[2]. For example,
            // Data[1]=5 decodes bytes 2 to 6.
            return Encoding.UTF8.GetString(resPacket.Data, 2, resPacket.Data[1]);
        }
    }
}
