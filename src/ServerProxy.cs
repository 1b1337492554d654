/*
 * Reads each packet from NetPeer as a ushort length, a ushort message id and a body, then raises
 * OnMessage with a reader positioned at the body. A disconnect is passed on as OnServerDisconnect.
 * The class also tracks latency and packet loss from timestamped pings.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ServerProxy : NetPeer
{
  public delegate void MessageHandler(ushort msg, BinaryReader br);
  public delegate void DisconnectHandler();

  public class PingStatus
  {
    public float mTimeStamp;
    public bool mLost = true;

    public PingStatus(float timeStamp)
    {
      mTimeStamp = timeStamp;
    }
  }

  public event MessageHandler OnMessage;
  public event DisconnectHandler OnServerDisconnect;

  public static float PingInterval = 0.5f;
  public static int NumSampledPings = 12;

  public void SetPingEnabled(bool enabled)
  {
    mPingEnabled = enabled;
  }

  public float GetLatency()
  {
    return mLatency;
  }

  public int GetPacketLoss()
  {
    return mPacketLoss;
  }

  protected void HandlePing(byte[] packet)
  {
    var ms = new MemoryStream(packet);
    var br = new BinaryReader(ms);
    // Skips the length and the message id.
    br.ReadUInt16();
    br.ReadUInt16();
    float timeStamp = br.ReadSingle();
    // The reply carries the sender's Time.time, so latency is the elapsed time in milliseconds,
    // never negative.
    mLatency = Mathf.Max(Time.time - timeStamp, 0f) * 1000f;
    foreach (PingStatus ping in mPings)
    {
      if (Mathf.Approximately(ping.mTimeStamp, timeStamp))
      {
        ping.mLost = false;
        break;
      }
    }
    RecalcPacketLoss();
    br.Close();
    ms.Close();
  }

  protected void UpdatePing(float deltaTime)
  {
    if (!mPingEnabled) return;
    mPingDelta += deltaTime;
    if (mPingDelta > PingInterval)
    {
      float timeStamp = Time.time;
      mPings.Add(new PingStatus(timeStamp));
      // Only the newest NumSampledPings sends are kept.
      while (mPings.Count > NumSampledPings)
      {
        mPings.RemoveAt(0);
      }
      RecalcPacketLoss();
      mPingDelta = 0;
    }
  }

  protected void RecalcPacketLoss()
  {
    mPacketLoss = 0;
    int pings = mPings.Count;
    // The newest ping is skipped because it may not have been answered yet; with 12 samples and 3
    // unanswered among the first 11, loss is 3.
    for (int i = 0; i < pings - 1; ++i)
    {
      if (mPings[i].mLost) mPacketLoss++;
    }
  }

  protected override void OnReceive(byte[] packet)
  {
    var ms = new MemoryStream(packet);
    var br = new BinaryReader(ms);
    br.ReadUInt16();
    ushort msg = br.ReadUInt16();
    if (OnMessage != null)
    {
      // Handlers must read during the call, because the stream is closed right after it returns.
      OnMessage(msg, br);
    }
    br.Close();
    ms.Close();
  }

  protected override void OnUpdate(float deltaTime)
  {
  }

  protected override void OnDisconnect()
  {
    if (OnServerDisconnect != null) OnServerDisconnect();
  }

  protected bool mPingEnabled;
  protected float mPingDelta;
  protected float mLatency;
  protected int mPacketLoss;
  protected List<PingStatus> mPings = new List<PingStatus>();
}
