/*
 * Drives a tappable flying object through flight, an optional stay and an optional slide-off, then
 * destruction, as IEnumerable states pushed onto one state machine. Presses and drag-overs feed
 * Hit. If the current state allows, Hit wipes the object: it fires the hit callback once, clears
 * the machine, and pushes a fall-off and destruction. Owners call Initialize to start it and may
 * register fly-end, hit and end callbacks; the end callback and the hint cleanup run in the
 * destroying state.
 */
using UnityEngine;
using System.Collections;

public class Projectile : MonoBehaviour
{
    #region Define
    private enum State
    {
        Flying,

        Staying,

        Falling,
    }

    public delegate void VoidDelegate(System.Object data);
    #endregion

    #region Variable
    public float FlingDuration = 0.8f;

    public float Gravity = -1500f;

    public Vector3 ScreenTarget = new Vector3(0, 0, -900f);

    public bool FlyCanHit = false;

    public GameObject HitHint;

    public string HitHintText = string.Empty;

    public Vector3 FallOffGravity = new Vector3(0, -5000f, 0);

    public Vector3 FallOffVelocity = new Vector3(0, 0f, 0);

    public float FallOffDuration = 1f;

    public bool Stay = false;

    public bool StayCanHit = false;

    public int StayDurability = 2;

    public float StayLength = 3f;

    public bool SlideOff = false;

    public Vector3 SlideOffGravity = new Vector3(0, -400f, 0);

    public Vector3 SlideOffVelocity = new Vector3(0, 0f, 0);

    public float SlideOffDuration = 1f;

    /// <summary>
    /// Each state's body sets this when it starts running, not when it is pushed, because iterator
    /// bodies are deferred; Hit reads it.
    /// </summary>
    private State mState = State.Flying;

    private VoidDelegate mCallbackEnd;

    private System.Object mEndData;

    private VoidDelegate mCallbackHit;

    private System.Object mHitData;

    /// <summary>
    /// Latches the first wipe so that later presses, drags and repeated callbacks are ignored.
    /// </summary>
    private bool mHasHit;

    /// <summary>
    /// Counts presses made while staying; Initialize resets neither this nor mHasHit.
    /// </summary>
    private int mHitCount;

    private VoidDelegate mCallbackFlyEnd;

    private GameObject mHintInstance;

    private StateMachine mStateMachine = new StateMachine();
    #endregion

    #region Operation
    private void Update()
    {
        mStateMachine.Update();
        if (Input.GetKeyDown(KeyCode.F))
        {
            Initialize(transform.localPosition);
        }
    }
    
    public void Initialize(Vector3 startPosition)
    {
        float limitX = 1024f;
        float limitY = 576f;

        // Clamps to ±1024 by ±576; a start at (1500, -700) becomes (1024, -576).
        startPosition.x = Mathf.Clamp(startPosition.x, -limitX, limitX);
        startPosition.y = Mathf.Clamp(startPosition.y, -limitY, limitY);

        transform.localPosition = startPosition;

        // Initializing again (the F key) starts over: the earlier hint and queued states go.
        if (mHintInstance != null)
        {
            Destroy(mHintInstance);
        }
        mStateMachine.Clear();

        if (HitHint != null && Game.Instance != null)
        {
            mHintInstance = Instantiate(HitHint) as GameObject;
            mHintInstance.GetComponentInChildren<UILabel>().text = HitHintText;
            GameUtility.SetParent(mHintInstance.transform, Game.Instance.transform);
        }
        
        // Push order is flight, then stay if Stay is set, then slide-off if SlideOff is set, then
        // destroy; with both flags false, only flying and destroying are pushed.
        mStateMachine.PushState(StateFlying());

        if (Stay == true)
        {
            mStateMachine.PushState(StateStaying());
        }

        if (SlideOff == true)
        {
            mStateMachine.PushState(StateFalling(true));
        }
        
        mStateMachine.PushState(StateDestroying());
    }

    public void SetEndCallback(VoidDelegate callback, System.Object data = null)
    {
        mCallbackEnd = callback;
        mEndData = data;
    }

    public void SetHitCallback(VoidDelegate callback, System.Object data = null)
    {
        mCallbackHit = callback;
        mHitData = data;
    }

    public void SetFlyEndCallback(VoidDelegate callback)
    {
        mCallbackFlyEnd = callback;
    }

    private IEnumerable StateFlying()   //In Air
    {
        mState = State.Flying;

        yield return Movement.Fling(gameObject, ScreenTarget, FlingDuration, Gravity);

        if (mCallbackFlyEnd != null)
        {
            // The fly-end callback always gets null, unlike the hit and end callbacks, which get
            // their stored data.
            mCallbackFlyEnd.Invoke(null);
        }
    }

    private IEnumerable StateStaying()  //On Target
    {
        mState = State.Staying;

        yield return UtilityStates.Delay(StayLength);
    }

    private IEnumerable StateFalling(bool slide)  //Fall Off, Slide Off
    {
        mState = State.Falling;

        if (slide == true)
        {
            yield return Movement.FreeFall(gameObject, SlideOffVelocity, SlideOffDuration, SlideOffGravity);
        }
        else
        {
            yield return Movement.FreeFall(gameObject, FallOffVelocity, FallOffDuration, FallOffGravity);
        }
    }

    private IEnumerable StateDestroying()
    {
        // This state is also pushed after a wipe, so the hint removal and the end callback run on
        // either path before the object is destroyed.
        if (mHintInstance != null)
        {
            Destroy(mHintInstance);
        }

        if (mCallbackEnd != null)
        {
            mCallbackEnd.Invoke(mEndData);
        }

        Destroy(gameObject);

        yield return StateMachine.InnerState.OnExit;
    }

    private void            OnPress(bool state)
    {
        if (state == true)
        {
            // Only the press-down event counts; the release is ignored.
            Hit(true);
        }
    }

    private void            OnDragOver()
    {
        Hit(false);
    }

    private void            Hit(bool press)
    {
        if (mHasHit == true)
        {
            return;
        }

        bool wipe = false;

        // Flying with FlyCanHit wipes on a press or a drag-over; staying with StayCanHit needs
        // presses; the Falling state never wipes.
        if (FlyCanHit == true && mState == State.Flying)
        {
            wipe = true;
        }
        else if (StayCanHit == true && mState == State.Staying && press == true)
        {
            mHitCount++;

            // With StayDurability 2, the first press only counts and the second wipes; a value of
            // 1 or less wipes on the first press.
            if (mHitCount >= StayDurability)
            {
                wipe = true;
            }
        }
        
        if (wipe == true)
        {
            mHasHit = true;

            // The callback runs before the machine is cleared, while mState still names the state
            // the object was hit in.
            if (mCallbackHit != null)
            {
                mCallbackHit.Invoke(mHitData);
            }

            mStateMachine.Clear();
            mStateMachine.PushState(StateFalling(false));
            mStateMachine.PushState(StateDestroying());
        }
    }
    #endregion


}
