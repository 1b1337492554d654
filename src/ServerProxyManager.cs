/*
 * Wraps one ServerProxy connection per server type as a component whose enabled flag drives the
 * connection. Open enables it, and the next Update hooks the proxy's message and disconnect
 * events. That Update also starts a connecting state that runs the blocking connect on a worker
 * thread and then raises OnConnect or OnError on the main thread. While connected, Update pumps
 * the proxy, and incoming messages are dispatched by id through a fixed handler table. Close
 * unhooks everything and resets the flags so a later Open starts over.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Threading;

public class ServerProxyManager : MonoBehaviour
{
    public delegate void MessageHandler(BinaryReader br);
    public delegate void ConnectionHandler();

    public string IP = string.Empty;
    public int Port;
    public NetDefines.ServerType ServerType;

    public ConnectionHandler OnConnect;
    public ConnectionHandler OnDisconnect;
    public ConnectionHandler OnError;

    public bool Connected { get { return mStatus == Status.Connected; } }

    enum Status
    {
        Connected,
        Disconnected,
        Error
    }

    private bool mInitialized;
    private ServerProxy mProxy = new ServerProxy();
    private Status mStatus = Status.Disconnected;
    private StateMachine mConnectionStateMachine = new StateMachine();

    private System.TimeSpan mTimeDiff;

    /// <summary>
    /// One handler per message id: Subscribe overwrites the slot and Unsubscribe clears it.
    /// OnMessage ignores ids of 95 or more, while indexing this array with such an id in Subscribe
    /// throws IndexOutOfRangeException.
    /// </summary>
    MessageHandler[] mMessageHandlers = new MessageHandler[95];

    private void Update()
    {
        if (!mInitialized)
            Initialize();

        mConnectionStateMachine.Update();

        // mStatus can change between frames through the connection thread or a server disconnect,
        // so the check runs every frame.
        if (mStatus == Status.Connected)
            mProxy.Update(Time.deltaTime);
    }

    private void OnDestroy()
    {
        SingletonMonoBehavior<NetworkManager>.Instance.RemoveServerProxyManager(this);

        Close();
    }

    public void Send(NetPacket pack)
    {
        mProxy.Send(pack.Base);
    }

    public void Subscribe(UserMessage messageId, MessageHandler callback)
    {
        mMessageHandlers[(int)messageId] = callback;
    }

    public void Unsubscribe(UserMessage messageId)
    {
        mMessageHandlers[(int)messageId] = null;
    }

    public void Open()
    {
        enabled = true;
    }

    /// <summary>
    /// The events are removed first so the next Initialize does not add them twice. Disabling the
    /// component stops Update, and resetting mInitialized makes the next Open hook the events again
    /// and start a fresh connection attempt.
    /// </summary>
    public void Close()
    {
        mProxy.OnMessage -= OnMessage;
        mProxy.OnServerDisconnect -= RaiseOnDisconnect;
        mProxy.Close();
        enabled = false;

        mConnectionStateMachine.Clear();

        mStatus = Status.Disconnected;
        mInitialized = false;
    }

    /// <summary>
    /// Starts a new attempt without Close, so the proxy events stay hooked and mStatus may still
    /// read Error when the attempt begins.
    /// </summary>
    public void RetryConnect()
    {
        mConnectionStateMachine.PushState(StateWithoutConnection());
    }

    private void Initialize()
    {
        mInitialized = true;
        mProxy.OnMessage += OnMessage;
        mProxy.OnServerDisconnect += RaiseOnDisconnect;

        mConnectionStateMachine.PushState(StateWithoutConnection());
    }

    private void OnMessage(ushort msg, BinaryReader br)
    {
        if (msg >= mMessageHandlers.Length)
            return;

        MessageHandler handler = mMessageHandlers[msg];

        if (handler != null)
            handler.Invoke(br);
    }

    private void RaiseOnDisconnect()
    {
        mStatus = Status.Disconnected;

        if (OnDisconnect != null)
            OnDisconnect();
    }

    private void RaiseOnConnect()
    {
        if (OnConnect != null)
            OnConnect();
    }

    private void RaiseOnError()
    {
        if (OnError != null)
            OnError();
    }

    public void SetServerTime(long serverTime)
    {
        // Stores the gap between the server's Unix time in seconds and the local clock, and
        // GetServerRealTime adds it back. If the server is 60 s ahead, mTimeDiff is +60 s and
        // GetServerRealTime returns the local time plus 60, as seconds since 1970.
        mTimeDiff = new System.DateTime(1970, 1, 1).AddSeconds(serverTime) - System.DateTime.Now;
    }

    public long GetServerRealTime()
    {
        return (long)((System.DateTime.Now + mTimeDiff) - new System.DateTime(1970, 1, 1)).TotalSeconds;
    }

    // This method should run on sub thread.
    private void TryConnectThread()
    {
        if (mProxy.Connect(IP, Port))
            mStatus = Status.Connected;
        else
            mStatus = Status.Error;
    }

    #region States

    /// <summary>
    /// OnConnect is raised here, inside Update on the main thread, not on the connecting thread.
    /// </summary>
    private IEnumerable StateWithConnection()
    {
        SingletonMonoBehavior<OnScreenLogger>.Instance.LogMessage("Connected to server.", Color.white);

        // Raise connected event
        RaiseOnConnect();

        yield return StateMachine.InnerState.OnExit;
    }

    /// <summary>
    /// The join is polled with a zero timeout, so the main thread never blocks. On a retry mStatus
    /// may already be Error, so the first wait ends at once; the join wait is what ensures the
    /// branch below reads the new attempt's result.
    /// </summary>
    private IEnumerable StateWithoutConnection()
    {
        Thread connectingThread = new Thread(TryConnectThread);
        connectingThread.Start();

        yield return StateMachine.InnerState.OnEnter;

        // Block until connection status has changed
        while (mStatus == Status.Disconnected)
        {
            yield return StateMachine.InnerState.OnUpdate;
        }

        // Non-blocking thread: block execution
        while (!connectingThread.Join(0))
        {
            yield return StateMachine.InnerState.OnUpdate;
        }

        // Go next state
        if (mStatus == Status.Connected)
            yield return StateWithConnection();
        else if (mStatus == Status.Error)
            yield return StateError();
    }

    private IEnumerable StateError()
    {
        RaiseOnError();
        yield return StateMachine.InnerState.OnExit;
    }

    #endregion
}
