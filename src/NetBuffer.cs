/*
 * A growable byte queue: Push appends at the end, and Pop drops bytes from the front by shifting
 * the rest down. Size, not Base.Length, counts the valid bytes.
 */
using System;

public class NetBuffer
{
  public byte[] Base
  {
    get
    {
      return mBuffer;
    }
  }

  public int Size
  {
    get
    {
      return mSize;
    }
  }

  public void Clear()
  {
    mBuffer = new byte[0];
    mSize = 0;
  }

  public void Push(byte[] bytes, int len)
  {
    int size = mSize + len;
    if (size > mBuffer.Length)
    {
      byte[] b = new byte[size];
      Buffer.BlockCopy(mBuffer, 0, b, 0, mSize);
      mBuffer = b;
    }
    Buffer.BlockCopy(bytes, 0, mBuffer, mSize, len);
    mSize = size;
  }

  public void Pop(int len)
  {
    // Popping more than Size empties the buffer instead of failing.
    len = Math.Min(len, mSize);
    int size = mSize - len;
    Buffer.BlockCopy(mBuffer, len, mBuffer, 0, size);
    mSize = size;
  }

  protected int mSize;
  protected byte[] mBuffer = new byte[0];
}
