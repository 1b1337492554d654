/*
 * Checks NetPacket's byte layout and NetPeer's receive path over a real loopback TCP connection.
 * RecordingPeer captures each packet handed to OnReceive and the disconnect callback. The tests
 * build wire bytes with Packet, send them from the accepted server socket, and drive the peer with
 * Pump, which calls Update until a condition holds. Framing is checked for packets that arrive
 * together, packets split across sends, and a bad length.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The packet framing every message rests on: NetPacket as written, NetPeer's receive path.
public class NetTests
{
    class RecordingPeer : NetPeer
    {
        /// <summary>
        /// Each entry is a whole packet with its header, since the assertions compare it with
        /// Packet's full output.
        /// </summary>
        public List<byte[]> Received = new List<byte[]>();
        public bool Disconnected;

        protected override void OnReceive(byte[] packet) { Received.Add(packet); }
        protected override void OnDisconnect() { Disconnected = true; }
    }

    /// <summary>
    /// Builds a packet of a ushort message id and an int value: a 2-byte header, a 2-byte id and a
    /// 4-byte value, so 8 bytes in all.
    /// </summary>
    static byte[] Packet(ushort message, int value)
    {
        var packet = new NetPacket();
        packet.Push(message);
        packet.Push(value);
        packet.UpdateHeader();
        var bytes = new byte[packet.Size];
        // Copies only the first Size bytes, because Base can be longer than the packet, as the
        // slice in the layout test shows.
        Buffer.BlockCopy(packet.Base, 0, bytes, 0, packet.Size);
        return bytes;
    }

    static void Pump(RecordingPeer peer, Func<bool> done)
    {
        // Runs at most 200 rounds of a 0.02 s Update and a 5 ms sleep, so a condition that never
        // holds ends the wait after about a second and the assertions after it report the failure.
        for (int i = 0; i < 200 && !done(); ++i)
        {
            peer.Update(0.02f);
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void PacketHoldsItsLengthThenTheValuesLittleEndian()
    {
        var packet = new NetPacket();
        packet.Push((ushort)7);
        packet.Push("hi");
        packet.UpdateHeader();

        // The size is header 2 + id 2 + string length prefix 2 + "hi" as two UTF-16 units 4 = 10.
        // UpdateHeader writes that total, header included, into the first two bytes.
        Assert.Equal(2 + 2 + 2 + 4, packet.Size);
        Assert.Equal(new byte[] { 10, 0, 7, 0, 4, 0, (byte)'h', 0, (byte)'i', 0 }, packet.Base[..packet.Size]);
    }

    [Fact]
    public void ReceiveSplitsJoinedPacketsAndJoinsSplitOnes()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var peer = new RecordingPeer();
        Assert.True(peer.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
        using (var server = listener.AcceptSocket())
        {
            byte[] first = Packet(1, 100), second = Packet(2, 200), third = Packet(3, 300);
            // These 19 bytes are two whole 8-byte packets plus the first 3 bytes of the third: its
            // header and half its id. The peer must hold that partial tail.
            var joined = new byte[first.Length + second.Length + 3];
            Buffer.BlockCopy(first, 0, joined, 0, first.Length);
            Buffer.BlockCopy(second, 0, joined, first.Length, second.Length);
            Buffer.BlockCopy(third, 0, joined, first.Length + second.Length, 3);
            server.Send(joined);
            Pump(peer, () => peer.Received.Count >= 2);
            Assert.Equal(new[] { first, second }, peer.Received);

            // The remaining 5 bytes complete the third packet, which must come out once they are
            // joined with the 3 held bytes.
            server.Send(third[3..]);
            Pump(peer, () => peer.Received.Count >= 3);
            Assert.Equal(third, peer.Received[2]);
            Assert.False(peer.Disconnected);
        }
        listener.Stop();
    }

    // A length below the header disconnects; a reconnect leaves the bad bytes behind.
    [Fact]
    public void LengthBelowTheHeaderDisconnectsAndAReconnectStartsClean()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var peer = new RecordingPeer();
        Assert.True(peer.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
        using (var server = listener.AcceptSocket())
        {
            // A length of 1 is below the 2-byte header, so the peer cannot frame it and
            // disconnects with the trailing bytes unread.
            server.Send(new byte[] { 1, 0, 9, 9 });
            Pump(peer, () => peer.Disconnected);
            Assert.True(peer.Disconnected);
            Assert.Null(peer.GetSocket());
            Assert.Empty(peer.Received);
        }
        // Reset by hand so the second connection's check reflects only that connection.
        peer.Disconnected = false;
        Assert.True(peer.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
        using (var server = listener.AcceptSocket())
        {
            byte[] packet = Packet(1, 100);
            server.Send(packet);
            // Waits on either outcome so that a disconnect caused by leftover bytes shows up at
            // once.
            Pump(peer, () => peer.Received.Count > 0 || peer.Disconnected);
            Assert.Equal(new[] { packet }, peer.Received);
            Assert.False(peer.Disconnected);
        }
        listener.Stop();
    }
}
