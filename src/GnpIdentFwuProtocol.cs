/*
 * Requests the GNP_IDENT_FWU_PROTOCOL identity item from a GN Protocol address and returns the
 * response payload without its first byte.
 */
using System;
using GnProtocol;

namespace FenteVel
{
    public static class GnpIdentFwuProtocol
    {
        public static byte[] Read(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            const byte GNP_IDENT = 2;
            const byte GNP_IDENT_FWU_PROTOCOL = 20;

            GnpPacket reqPacket = new GnpPacket
                                      {
                                          Command = GNP_IDENT,
                                          DestinationAddress = gnDestinationAddress,
                                          Type = GnpPacket.PacketType.Request,
                                          Data = new byte[] {GNP_IDENT_FWU_PROTOCOL}
                                      };

            GnpPacket resPacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(reqPacket);

            // Return whole packet to reflect situation where devices are released with multiple protocol status' in one packet (fwuOHA1/...)
            var returnPacket = new byte[resPacket.Data.Length - 1];
            // Everything after Data[0] is copied, so a 5-byte payload yields 4 bytes. The response
            // must carry at least one data byte.
            Array.Copy(resPacket.Data, 1, returnPacket, 0, returnPacket.Length);

            return returnPacket;
        }
    }
}
