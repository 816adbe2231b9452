/*
 * Checks that Base64Decode turns one received line (Base64 of a 38-byte packet plus CR LF, in a
 * larger buffer) back into exactly those bytes and length.
 */
using System;
using System.Linq;
using System.Text;
using IU_LogDataRS;
using Xunit;

public class Base64CoderTests
{
    [Fact]
    public void DecodesOnePacketLine()
    {
        byte[] packet = new byte[38];
        BitConverter.GetBytes(0x78355549u).CopyTo(packet, 0);
        packet[4] = 0x40;
        BitConverter.GetBytes(123.5f).CopyTo(packet, 20);
        byte[] text = Encoding.ASCII.GetBytes(Convert.ToBase64String(packet) + "\r\n");
        byte[] received = new byte[65535];
        text.CopyTo(received, 0);
        byte[] logData = new byte[4096];

        // Only text.Length bytes are read, so the buffer's trailing zeros don't count.
        int length = new Base64Coder().Base64Decode(logData, received, text.Length);

        Assert.Equal(packet.Length, length);
        Assert.Equal(packet, logData.Take(length).ToArray());
    }
}
