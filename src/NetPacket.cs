/*
 * Builds an outgoing packet whose first two bytes hold its total length, followed by values
 * appended in BinaryWriter's little-endian layout. Callers push fields, then call UpdateHeader
 * before sending Base up to Size.
 */
using System.IO;
using System.Text;

public class NetPacket : NetBuffer
{
  /// <summary>
  /// Length of the ushort size prefix reserved at the front of every packet; NetPeer expects the
  /// same prefix when it splits received data.
  /// </summary>
  public static int NetPacketHeaderSize = 2;

  public NetPacket()
  {
    var bytes = new byte[NetPacketHeaderSize];
    Push(bytes, NetPacketHeaderSize);
  }

  /// <summary>
  /// Restores the empty packet state, in which only the zeroed header bytes remain.
  /// </summary>
  public void Clear()
  {
    base.Clear();
    var bytes = new byte[NetPacketHeaderSize];
    Push(bytes, NetPacketHeaderSize);
  }

  public void Push(bool v)
  {
    // A bool is written as a single byte, 1 or 0.
    int size = sizeof(bool);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  public void Push(ushort v)
  {
    int size = sizeof(ushort);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  public void Push(short v)
  {
    int size = sizeof(short);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  public void Push(uint v)
  {
    int size = sizeof(uint);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  public void Push(int v)
  {
    int size = sizeof(int);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  public void Push(ulong v)
  {
    int size = sizeof(ulong);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  public void Push(long v)
  {
    int size = sizeof(long);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  public void Push(float v)
  {
    int size = sizeof(float);
    var bytes = new byte[size];
    var ms = new MemoryStream(bytes);
    var bw = new BinaryWriter(ms);
    bw.Write(v);
    bw.Close();
    ms.Close();
    Push(bytes, size);
  }

  /// <summary>
  /// Strings go out as a ushort byte count followed by the UTF-16 bytes; "ab" becomes 04 00 61 00
  /// 62 00.
  /// </summary>
  public void Push(string v)
  {
    var bytes = Encoding.Unicode.GetBytes(v);
    Push((ushort)bytes.Length);
    Push(bytes, bytes.Length);
  }

  public void Push(string v, Encoding encoding)
  {
    var bytes = encoding.GetBytes(v);
    Push((ushort)bytes.Length);
    Push(bytes, bytes.Length);
  }

  /// <summary>
  /// Overwrites the reserved prefix with the current size, header included; a packet with one int
  /// pushed has Size 6, so it begins 06 00. Pushes after this call leave the header stale.
  /// </summary>
  public void UpdateHeader()
  {
    var ms = new MemoryStream(mBuffer);
    var bw = new BinaryWriter(ms);
    bw.Write((ushort)mSize);
    bw.Close();
    ms.Close();
  }
}
