/*
 * Socket helpers for configuring keep-alive and for reading the length-prefixed strings that
 * NetPacket writes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class NetUtility
{
  public static void SetKeepAlive(Socket socket, ulong time, ulong interval)
  {
    try
    {
      // The three values are on/off, idle time and probe interval, each stored as 4 little-endian
      // bytes; a time of 8000 gives 40 1F 00 00. A zero time or interval turns the flag off.
      ulong[] rawValues =
      {
        (time == 0 || interval == 0) ? 0U : 1U,
        time,
        interval
      };
      byte[] b = new byte[12];
      for (int i = 0; i < rawValues.Length; i++)
      {
        b[i * 4 + 3] = (byte)((rawValues[i] >> 24) & 0xFF);
        b[i * 4 + 2] = (byte)((rawValues[i] >> 16) & 0xFF);
        b[i * 4 + 1] = (byte)((rawValues[i] >> 8) & 0xFF);
        b[i * 4 + 0] = (byte)((rawValues[i] >> 0) & 0xFF);
      }
      byte[] outOptionValues = BitConverter.GetBytes(0);
      socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true); // on
      socket.IOControl(IOControlCode.KeepAliveValues, b, outOptionValues);
    }
    catch (Exception e)
    {
      if (e is SocketException)
      {
        SocketException se = e as SocketException;
        Debug.Log(string.Format("ErrorCode: {0}, NativeErrorCode: {1}, SocketErrorCode: {2}.", se.ErrorCode, se.NativeErrorCode, se.SocketErrorCode));
      }
    }
  }

  public static string ReadString(BinaryReader br)
  {
    // The prefix is a byte count, not a character count.
    ushort len = br.ReadUInt16();
    return Encoding.Unicode.GetString(br.ReadBytes(len));
  }

  public static string ReadString(BinaryReader br, Encoding encoding)
  {
    ushort len = br.ReadUInt16();
    return encoding.GetString(br.ReadBytes(len));
  }
}
