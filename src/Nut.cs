/*
 * Flings a nut from an owner to a random spot near screen centre. On arrival it calls the camera's
 * HorseInjury with the shaking settings and enlarges, then slides down and is destroyed. A press
 * while the nut is deep enough in its flight knocks it away instead. The state machine holds the
 * sequence, and mWiped decides whether a press still counts.
 */
using System.Collections;
using UnityEngine;

public class            Nut : MonoBehaviour
{
    #region Variable
    private bool        mWiped;
    public float        FlingDuration           = .8f;
    public float        Gravity                 = -1500f;
    public float        ScreenDepth             = -900f;
    public float        WipableDepth            = -800f;
    public float        ShakingPeriod           = 1f;
    public float        ShakingFrequency        = 3f;
    public float        ShakingAmplitude        = 100f;
    public float        Enlargement             = 1.1f;

    public float        SlideOffGravity         = -100f;

    public float        FallOffGravity          = -5000f;
    public Vector3      FallOffVelocity         = new Vector3(0, 800f, 10f);
    public float        FallOffDuration         = 1f;

    public Vector2      ScreenOffsetRange       = new Vector2(30, 15);
    private StateMachine mStateMachine  = new StateMachine();
    #endregion

    #region Operation
    private void            Start()
    {
    }

    private void            Update()
    {
        mStateMachine.Update();
    }

    public void             Initialize(Transform owner)
    {
        GameCamera camera = Game.Instance.Camera;
        Vector3 cameraPos = camera.transform.localPosition;

        // Starts at the owner's position shifted by the camera's x and y, keeping the owner's z.
        Vector3 nutPos = owner.transform.localPosition;
        nutPos.x += cameraPos.x;
        nutPos.y += cameraPos.y;
        transform.localPosition = nutPos;

        Vector3 targetPos = new Vector3(
            Random.Range(-ScreenOffsetRange.x, ScreenOffsetRange.x),
            Random.Range(-ScreenOffsetRange.y, ScreenOffsetRange.y),
            ScreenDepth);

        mStateMachine.PushState(Movement.Fling(gameObject, targetPos, FlingDuration, Gravity));
        mStateMachine.PushState(StateHitting());
        // The slide-off uses zero starting velocity and the gentle SlideOffGravity, unlike the
        // upward FallOffVelocity used when the nut is pressed away.
        mStateMachine.PushState(Movement.FreeFall(gameObject, Vector3.zero, FallOffDuration, new Vector3(0, SlideOffGravity, 0)));
        mStateMachine.PushState(StateDestroying());
	}

    private IEnumerable     StateHitting()
    {
        // This is set when the iterator first runs, on arrival, not when it is pushed; after that,
        // OnPress ignores presses.
        mWiped = true;

        //Horse Injury
        Game.Instance.Camera.HorseInjury(ShakingPeriod, ShakingFrequency, ShakingAmplitude);
        //Enlargement transform
        transform.localScale = new Vector3(Enlargement, Enlargement, 1);

        yield return StateMachine.InnerState.OnExit;
    }

    private IEnumerable     StateDestroying()
    {
        Destroy(gameObject);
        yield return StateMachine.InnerState.OnExit;
    }

    private void            OnPress(bool state)
    {
        if (mWiped == true)
        {
            return;
        }

        float nutDepth = transform.localPosition.z;
        // A more negative z is nearer the ScreenDepth target: with the defaults, a press at z -850
        // knocks the nut away and one at -700 is ignored.
        if (nutDepth < WipableDepth)
        {
            mWiped = true;
            mStateMachine.Clear();
            mStateMachine.PushState(Movement.FreeFall(gameObject, FallOffVelocity, FallOffDuration, new Vector3(0, FallOffGravity, 0)));
            mStateMachine.PushState(StateDestroying());
        }
    }
    #endregion
}
