/*
 * Keeps a TCP client connection and splits its byte stream into length-prefixed packets. After
 * Connect, Update must be called regularly: it reads without blocking, buffers bytes in mBuffer,
 * passes each complete packet to OnReceive and then calls OnUpdate. Socket errors or a server
 * close shut the socket and call OnDisconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class NetPeer
{
  public static ulong SocketKeepAliveTime = 8000;
  public static ulong SocketKeepAliveInterval = 3000;
  public static int SocketLingerTime = 3;

  public Socket GetSocket()
  {
    return mSocket;
  }

  public bool Connect(string address, int port)
  {
    try
    {
      IPEndPoint ipEndPoint = null;
      IPAddress ipAddress = null;
      if (IPAddress.TryParse(address, out ipAddress))
      {
        ipEndPoint = new IPEndPoint(ipAddress, port);
      }
      else
      {
        // Host names are resolved through DNS, and the first listed address is used.
        IPHostEntry entry = Dns.GetHostEntry(address);
        ipEndPoint = new IPEndPoint(entry.AddressList[0], port);
      }
      mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      mSocket.Connect(ipEndPoint);
      if (mSocket == null || !mSocket.Connected)
      {
        Close();
      }
      else
      {
        NetUtility.SetKeepAlive(mSocket, SocketKeepAliveTime, SocketKeepAliveInterval);
        mSocket.NoDelay = true;
        LingerOption lingerOption = new LingerOption(true, SocketLingerTime);
        mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
      }
    }
    catch (Exception e)
    {
      Debug.LogWarning(e);
      if (e is SocketException)
      {
        SocketException se = e as SocketException;
        Debug.LogWarning(string.Format("ErrorCode: {0}, NativeErrorCode: {1}, SocketErrorCode: {2}.", se.ErrorCode, se.NativeErrorCode, se.SocketErrorCode));
      }
      Close();
    }
    return mSocket != null && mSocket.Connected;
  }

  public bool Update(float deltaTime)
  {
    if (mSocket == null) return false;
    try
    {
      // A zero timeout makes this a non-blocking check for readable data or a closed connection.
      if (mSocket.Poll(0, SelectMode.SelectRead))
      {
        int len = mSocket.Receive(mTempBuffer);
        if (len > 0)
        {
          mBuffer.Push(mTempBuffer, len);
          // One read may hold several packets or only part of one; the loop drains every complete
          // packet and leaves any partial tail for the next Update.
          while (true)
          {
            int packetSize = ExtraNetPacket();
            if (packetSize > 0)
            {
              byte[] packet = new byte[packetSize];
              Buffer.BlockCopy(mBuffer.Base, 0, packet, 0, packetSize);
              OnReceive(packet);
              // The packet is removed only after OnReceive returns, so the next loop pass finds
              // the following packet at offset 0.
              mBuffer.Pop(packetSize);
            }
            else
            {
              break;
            }
          }
        }
        else
        {
          // A readable socket that returns zero bytes means the server closed the connection.
          Close();
          OnDisconnect();
        }
      }
    }
    catch (Exception e)
    {
      Debug.LogWarning(e);
      if (e is SocketException)
      {
        SocketException se = e as SocketException;
        Debug.LogWarning(string.Format("ErrorCode: {0}, NativeErrorCode: {1}, SocketErrorCode: {2}.", se.ErrorCode, se.NativeErrorCode, se.SocketErrorCode));
      }
      Close();
      OnDisconnect();
    }
    OnUpdate(deltaTime);
    return true;
  }

  public void Send(byte[] data)
  {
    if (mSocket == null) return;
    try
    {
      // If the socket is not writable at that moment, the data is not sent and no error is raised.
      if (mSocket.Poll(0, SelectMode.SelectWrite))
      {
        mSocket.Send(data);
      }
    }
    catch (Exception e)
    {
      Debug.LogWarning(e);
      if (e is SocketException)
      {
        SocketException se = e as SocketException;
        Debug.LogWarning(string.Format("ErrorCode: {0}, NativeErrorCode: {1}, SocketErrorCode: {2}.", se.ErrorCode, se.NativeErrorCode, se.SocketErrorCode));
      }
      Close();
      OnDisconnect();
    }
  }

  public void Close()
  {
    if (mSocket != null)
    {
      mSocket.Close();
      mSocket = null;
      mBuffer.Clear();
    }
  }

  protected int ExtraNetPacket()
  {
    if (mBuffer.Size < NetPacket.NetPacketHeaderSize) return 0;
    // The length prefix counts itself; with bytes 0A 00 on a little-endian machine the packet is
    // 10 bytes long, and it is returned only once at least 10 bytes are buffered.
    ushort len = BitConverter.ToUInt16(mBuffer.Base, 0);
    if (len < NetPacket.NetPacketHeaderSize)
    {
      // A length below the header size cannot be valid; the exception reaches Update's catch,
      // which disconnects.
      throw new ProtocolViolationException(string.Format("Invalid packet length: {0}.", len));
    }
    if (mBuffer.Size < len) return 0;
    return len;
  }

  protected virtual void OnDisconnect()
  {
  }

  protected virtual void OnReceive(byte[] packet)
  {
  }

  protected virtual void OnUpdate(float deltaTime)
  {
  }

  protected Socket mSocket;
  protected byte[] mTempBuffer = new byte[16400];

  protected NetBuffer mBuffer = new NetBuffer();
}
