/*
 * Pressing F slows game time to 0.3 and, for half a second, flings the Rider up and left under
 * strong downward gravity while tilting it 120 degrees about Z.
 */
using UnityEngine;

public class FallTest : MonoBehaviour
{
    public Transform        Rider;
    private StateMachine    mStateMachine   = new StateMachine();

    // Update is called once per frame
    void Update()
    {
        mStateMachine.Update();

        if (Input.GetKeyDown(KeyCode.F))
        {
            Fall();
        }
    }

    private void Fall()
    {
        Time.timeScale = 0.3f;

        mStateMachine.PushState(Movement.FreeFall(Rider.gameObject, new Vector3(-1500f, 2000f, 0), 0.5f, new Vector3(0, -8000f, 0)));

        // Setting ignoreTimeScale to false makes the tilt run at the same 0.3 time scale as the
        // fall.
        TweenRotation.Begin(Rider.gameObject, 0.5f, Quaternion.Euler(new Vector3(0, 0, 120))).ignoreTimeScale = false;
    }
}
