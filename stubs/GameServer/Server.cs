// Part of the stand-in for the game's login server, forward server and file host: the settings,
// the listeners on 127.0.0.1 (one thread per connection), the framing (u16 total length including
// itself, u16 message id, body; little-endian) and the dispatch. A message is handled by the method
// of this partial class named "On" + its UserMessage name, taking (Link, BinaryReader over the
// body); the login port handles LoginMessages, the forward port every other message. Every handler
// runs under one lock, so the shared state needs no other locking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace GameServer
{
    public delegate void Handler(Link link, BinaryReader br);

    // One client connection on the login or the forward port.
    public class Link
    {
        public Socket Socket;
        public bool Forward;
        // The account logged in on this forward connection (AccountLoadBasics), else null.
        public Account Account;

        public void Send(NetPacket packet)
        {
            packet.UpdateHeader();
            try
            {
                Socket.Send(packet.Base, 0, packet.Size, SocketFlags.None);
            }
            catch (Exception)
            {
                Close();
            }
        }

        // Ends the link after what was sent; the link's own thread then closes the socket (closing
        // it under a blocked read would reset the connection and could drop the last message).
        public void Close()
        {
            try
            {
                Socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
        }
    }

    public partial class Server
    {
        // The actual bound ports.
        public int LoginPort, ForwardPort, HttpPort;

        static readonly HashSet<UserMessage> LoginMessages = new HashSet<UserMessage>
        {
            UserMessage.VersionVerification, UserMessage.DataHash, UserMessage.FileHostRequest,
            UserMessage.AccountCreate, UserMessage.AccountLogin,
        };

        readonly Dictionary<string, string> mSettings = new Dictionary<string, string>();
        readonly Handler[] mHandlers = new Handler[(int)UserMessage.Count];
        readonly object mLock = new object();
        readonly List<Link> mLinks = new List<Link>();
        TcpListener mLoginListener, mForwardListener, mHttpListener;

        // Settings: login=PORT forward=PORT http=PORT (0 or absent = a free port), data=DIR (default
        // "data"), version=N (lowest executable version accepted, default 1), url=URL (the update page
        // for an out-of-date client, default http://127.0.0.1/update).
        public Server(string[] args)
        {
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq > 0)
                {
                    mSettings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
                }
            }
            foreach (UserMessage id in Enum.GetValues<UserMessage>())
            {
                MethodInfo method = typeof(Server).GetMethod("On" + id, BindingFlags.Instance | BindingFlags.NonPublic);
                if (method != null)
                {
                    mHandlers[(int)id] = (Handler)method.CreateDelegate(typeof(Handler), this);
                }
            }
        }

        string Setting(string key, string fallback)
        {
            string value;
            return mSettings.TryGetValue(key, out value) ? value : fallback;
        }

        public void Start()
        {
            mLoginListener = Listen("login", socket => Serve(socket, false));
            mForwardListener = Listen("forward", socket => Serve(socket, true));
            mHttpListener = Listen("http", ServeHttp);
            LoginPort = ((IPEndPoint)mLoginListener.LocalEndpoint).Port;
            ForwardPort = ((IPEndPoint)mForwardListener.LocalEndpoint).Port;
            HttpPort = ((IPEndPoint)mHttpListener.LocalEndpoint).Port;
            StartDistrict();
        }

        public void Stop()
        {
            mLoginListener.Stop();
            mForwardListener.Stop();
            mHttpListener.Stop();
            mDistrictTimer.Dispose();
            lock (mLock)
            {
                foreach (Link link in mLinks.ToArray())
                {
                    link.Close();
                }
            }
        }

        TcpListener Listen(string key, Action<Socket> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(Setting(key, "0")));
            listener.Start();
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Socket socket = listener.AcceptSocket();
                        new Thread(() => serve(socket)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        void Serve(Socket socket, bool forward)
        {
            Link link = new Link { Socket = socket, Forward = forward };
            lock (mLock)
            {
                mLinks.Add(link);
            }
            try
            {
                BinaryReader reader = new BinaryReader(new NetworkStream(socket));
                while (true)
                {
                    int length = reader.ReadUInt16();
                    BinaryReader br = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 2)));
                    UserMessage id = (UserMessage)br.ReadUInt16();
                    lock (mLock)
                    {
                        Dispatch(link, id, br);
                    }
                }
            }
            catch (IOException)
            {
                // The client closed the link, or a message was shorter than its reader.
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            lock (mLock)
            {
                mLinks.Remove(link);
                socket.Close();
                if (link.Account != null && link.Account.Link == link)
                {
                    link.Account.Link = null;
                    ContactsLeft(link.Account);
                }
            }
        }

        void Dispatch(Link link, UserMessage id, BinaryReader br)
        {
            Handler handler = (int)id < mHandlers.Length ? mHandlers[(int)id] : null;
            if (handler == null || LoginMessages.Contains(id) == link.Forward)
            {
                return;
            }
            // On the forward link everything but AccountLoadBasics needs a logged-in account.
            if (link.Forward && link.Account == null && id != UserMessage.AccountLoadBasics)
            {
                return;
            }
            if (PveHandles(link, id, br))
            {
                return;
            }
            handler(link, br);
        }

        static NetPacket Packet(UserMessage id)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)id);
            return packet;
        }

        static void SendCode(Link link, UserMessage id, ErrorCode code)
        {
            NetPacket packet = Packet(id);
            packet.Push((ushort)code);
            link.Send(packet);
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
