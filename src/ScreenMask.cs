/*
 * Covers the screen for AliveDuration, then falls off and destroys itself, unless it is dragged
 * across enough to be wiped earlier. Drag deltas add up into a running distance; crossing
 * WipeNeedDistance fires the wipe callback once and restarts the machine with the fall and
 * destruction. OnDestroy ties the hint object to this object's lifetime.
 */
using UnityEngine;
using System.Collections;

public class ScreenMask : MonoBehaviour
{
    #region Define


    public delegate void VoidDelegate(System.Object data);
    #endregion

    #region Variable
    public GameObject HitHint;

    public float WipeNeedDistance = 400f;

    public float AliveDuration = 3f;
    
    public string HitHintText = string.Empty;

    public Vector3 FallOffGravity = new Vector3(0, -5000f, 0);

    public Vector3 FallOffVelocity = new Vector3(0, 0f, 0);

    public float FallOffDuration = 1f;

    /// <summary>
    /// Sum of the drag delta lengths, not the net displacement, so back-and-forth rubbing counts in
    /// full.
    /// </summary>
    private float mDragedDiatance = 0;

    private bool mWiped = false;

    private VoidDelegate mCallbackWipe;

    private System.Object mWipeData;

    private GameObject mHintInstance;

    private StateMachine mStateMachine = new StateMachine();
    #endregion

    #region Operation
    // Update is called once per frame
    void Update()
    {
        mStateMachine.Update();
    }

    /// <summary>
    /// Removes the hint whenever this object goes, whichever path destroyed it.
    /// </summary>
    void OnDestroy()
    {
        if (mHintInstance != null)
        {
            Destroy(mHintInstance);
        }
    }

    public void Initialize()
    {        
        if (HitHint != null)
        {
            mHintInstance = Instantiate(HitHint) as GameObject;
            mHintInstance.GetComponentInChildren<UILabel>().text = HitHintText;
            GameUtility.SetParent(mHintInstance.transform, Game.Instance.transform);
        }
        
        mStateMachine.PushState(this.StateAlive(AliveDuration));
        mStateMachine.PushState(Movement.FreeFall(gameObject, FallOffVelocity, FallOffDuration, FallOffGravity));
        mStateMachine.PushState(this.StateDestroying());
    }

    private IEnumerable StateAlive(float duration)
    {
        yield return UtilityStates.Delay(duration);
    }

    private IEnumerable StateDestroying()
    {
        Destroy(gameObject);
        yield return StateMachine.InnerState.OnExit;
    }

    public void SetWipeCallback(VoidDelegate callback, System.Object data = null)
    {
        mCallbackWipe = callback;
        mWipeData = data;
    }

    private void OnDrag(object obj)
    {
        if (mWiped == true)
        {
            return;
        }

        // obj must be a boxed Vector2; any other value throws here.
        Vector2 dragDelta = (Vector2)obj;
        mDragedDiatance += dragDelta.magnitude;

        // With the default of 400, drags of 150, 150 and 120 wipe on the third, at a total of 420.
        if (mDragedDiatance >= WipeNeedDistance)
        {
            OnWipe();
        }
    }

    private void OnWipe()
    {
        // Set before the callback so that drags during or after it return at once.
        mWiped = true;

        if (mCallbackWipe != null)
        {
            mCallbackWipe.Invoke(mWipeData);
        }

        mStateMachine.Clear();
        mStateMachine.PushState(Movement.FreeFall(gameObject, FallOffVelocity, FallOffDuration, FallOffGravity));
        mStateMachine.PushState(StateDestroying());
    }

    #endregion


}
