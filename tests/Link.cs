using System;
using System.IO;
using System.Net.Sockets;
using Xunit;

// A plain connection speaking the protocol with the game's NetPacket (a second player), and the
// accounts the tests make with it as the client makes them.
public sealed class Link : IDisposable
{
    readonly Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000, NoDelay = true };
    readonly BinaryReader mReader;
    public uint Id;

    public Link(int port)
    {
        mSocket.Connect("127.0.0.1", port);
        mReader = new BinaryReader(new NetworkStream(mSocket));
    }

    public void Send(UserMessage id, params object[] values)
    {
        NetPacket packet = new NetPacket();
        packet.Push((ushort)id);
        foreach (object value in values)
        {
            if (value is ushort) packet.Push((ushort)value);
            else if (value is short) packet.Push((short)value);
            else if (value is uint) packet.Push((uint)value);
            else if (value is float) packet.Push((float)value);
            else packet.Push((string)value);
        }
        packet.UpdateHeader();
        mSocket.Send(packet.Base, 0, packet.Size, SocketFlags.None);
    }

    // The body of the next message with this id (others are skipped); with a play, the game runs
    // frames while nothing has come.
    public BinaryReader Read(UserMessage id, Play play = null)
    {
        while (true)
        {
            Assert.True(play == null || play.Until(() => mSocket.Available > 0));
            BinaryReader body = new BinaryReader(new MemoryStream(mReader.ReadBytes(mReader.ReadUInt16() - 2)));
            if (body.ReadUInt16() == (ushort)id)
            {
                return body;
            }
        }
    }

    // Sends one message and returns the body of the first reply with that id, after the id.
    public BinaryReader Ask(UserMessage id, UserMessage reply, params object[] values)
    {
        Send(id, values);
        return Read(reply);
    }

    // The next message with one of these ids (others are skipped): its id, then its body.
    public BinaryReader ReadAny(params UserMessage[] ids)
    {
        while (true)
        {
            BinaryReader body = new BinaryReader(new MemoryStream(mReader.ReadBytes(mReader.ReadUInt16() - 2)));
            if (Array.IndexOf(ids, (UserMessage)body.ReadUInt16()) >= 0)
            {
                body.BaseStream.Position = 0;
                return body;
            }
        }
    }

    public void Dispose()
    {
        mSocket.Close();
    }

    // Logs in (or creates) an account on the login port, then opens the forward link with
    // AccountLoadBasics, as the client does; returns that link.
    public static Link Enter(Play play, UserMessage how, string account, string password)
    {
        uint id;
        int port;
        using (Link login = new Link(play.LoginPort))
        {
            login.Send(how, account, password);
            BinaryReader transmit = login.Read(UserMessage.AccountTransmit);
            id = transmit.ReadUInt32();
            transmit.ReadBytes(transmit.ReadUInt16());
            port = transmit.ReadInt32();
        }
        Link forward = new Link(port) { Id = id };
        forward.Ask(UserMessage.AccountLoadBasics, UserMessage.AccountLoadBasics, id);
        return forward;
    }

    // A player with the male character of this name: a new account (the name in lower case,
    // password "pw"), then InitCharacterSelect on the forward link; returns that link, still open.
    public static Link Player(Play play, string name)
    {
        Link forward = Enter(play, UserMessage.AccountCreate, name.ToLower(), "pw");
        Assert.Equal((ushort)ErrorCode.Succeeded, forward.Ask(UserMessage.InitCharacterSelect, UserMessage.InitCharacterSelect, Defines.InitialCharacterMaleKind, name).ReadUInt16());
        return forward;
    }

    // The same player, its link closed: its account id.
    public static uint Create(Play play, string name)
    {
        using (Link forward = Player(play, name))
        {
            return forward.Id;
        }
    }
}
