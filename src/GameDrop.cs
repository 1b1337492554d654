/*
 * Animates a dropped item that bounces onto a random spot, blinks near the end of its life, and
 * can be picked once. Initialize pushes a drop-and-bounce state and a lifetime state onto a state
 * machine that Update advances each frame. The lifetime state sets the dead flag once
 * Defines.GameDropLife seconds pass. A press or hover sends a single pick message to the forward
 * server. Kill replaces all states with a short slide and fade that also ends in dead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GameDrop : MonoBehaviour
{
    private Vector2 StartPos = Vector2.zero;
    private Vector2 EndPos;
    private Vector2 Gravity = new Vector2(0, -20000);
    private Vector2 mSpeed;
    private Vector2 mAltitute;
    private float Duration = 0.3f;
    private float Restitution = 0.4f;
    private int NumStutters = 3;

    private short mDropID;
    private UISprite mSprite;
    private float mStartTime;

    private bool mPicked = false;

    private bool dead = false;

    private StateMachine mStatemachine = new StateMachine();


    void Update()
    {
        mStatemachine.Update();
    }

    public void Initialize(short id, ushort type)
    {
        mDropID = id;
        mSprite = GetComponent<UISprite>();
        EndPos.x = Random.Range(-150, -250);
        EndPos.y = Random.Range(-50, -150);
        transform.localPosition = StartPos;
        mStartTime = Time.time;
        mStatemachine.PushState(StateDrop());
        mStatemachine.PushState(StateCheckLife());
    }

    IEnumerable StateDrop()
    {
        int landings = 0;
        bool animating = true;
        mAltitute = StartPos;
        // Launch velocity chosen so a ballistic path under Gravity lands on EndPos after Duration
        // seconds. For example, EndPos.y = -100 gives ((-100) + 900) / 0.3, about 2667 upward.
        mSpeed = (EndPos - StartPos - 0.5f * Gravity * Duration * Duration) / Duration;
        bool firstTime = true;
        while (animating)
        {
            float timeslice = Time.deltaTime;
            mAltitute += mSpeed * timeslice + Gravity * timeslice * timeslice * 0.5f;
            mSpeed += Gravity * timeslice;
            // Only a downward crossing of the ground line counts as a landing; each one flips y
            // speed at 40% strength until the fourth landing ends the animation.
            if (mAltitute.y <= EndPos.y && mSpeed.y < 0)
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                mAltitute.y = EndPos.y;
                landings++;
                if (landings > NumStutters)
                {
                    animating = false;
                }
                else
                {
                    mSpeed.y = -mSpeed.y * Restitution;
                }
            }

            transform.localPosition = mAltitute;

            yield return StateMachine.InnerState.OnUpdate;
        }
    }

    IEnumerable StateCheckLife()
    {
        // The drop starts a ping-pong alpha blink 2 seconds before its life ends, then marks
        // itself dead.
        float endTime = mStartTime + Defines.GameDropLife;
        float startBlinkTime = endTime - 2;
        while (Time.time < startBlinkTime)
        {
            yield return StateMachine.InnerState.OnUpdate;
        }

        TweenAlpha ta = TweenAlpha.Begin(gameObject, 0.2f, 0);
        ta.style = UITweener.Style.PingPong;

        while (Time.time >= startBlinkTime && Time.time < endTime)
        {
            yield return StateMachine.InnerState.OnUpdate;
        }

        dead = true;
    }

    void OnPress(bool state)
    {
        Hit();    
    }

    void OnHoverOver()
    {
        Hit();
    }

    /// <summary>
    /// mPicked limits each drop to one pick message even when press and hover both fire. It stays
    /// set even if no forward proxy exists to send it.
    /// </summary>
    public void Hit()
    {
        if (mPicked)
        {
            return;
        }

        mPicked = true;
        NetPacket packet = new NetPacket();
        packet.Push((ushort)UserMessage.Pick);
        packet.Push(mDropID);
        // The header is updated after the message ID and drop ID are pushed.
        packet.UpdateHeader();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy != null)
        {
            proxy.Send(packet);
        }
    }

    IEnumerable StateEaseOut()
    {
        mSprite.alpha = 1;
        TweenPosition.Begin(this.gameObject, 0.3f, new Vector3(-600.0f, -410.0f, 0)).method = UITweener.Method.EaseOut;
        TweenAlpha.Begin(this.gameObject, 0.3f, 0.5f).method = UITweener.Method.EaseOut;
        yield return UtilityStates.Delay(0.2f);
        dead = true;
    }

    /// <summary>
    /// Clears pending states so the lifetime blink cannot also run, then slides toward (-600, -410)
    /// while fading to half alpha; it is dead after 0.2 s.
    /// </summary>
    public void Kill()
    {
        mStatemachine.Clear();
        mStatemachine.PushState(StateEaseOut());
    }

    public bool IsDead()
    {
        return dead;
    }
}
