/*
 * Places a claw mark at a random offset. After BloodTime, it triggers the injury effect and a
 * camera shake, then stays until TotalTIme and destroys itself.
 */
using UnityEngine;
using System.Collections;

public class TigerPaw : MonoBehaviour
{
    public Vector2                          OffsetRange;
    public float                            BloodTime;
    public float                            TotalTIme;
    private StateMachine                    mStateMachine   = new StateMachine();

    // Update is called once per frame
    void Update()
    {
        mStateMachine.Update();
    }

    #region Initialize
    public void                             Initialize()
    {
        // Uniform within ±OffsetRange on x and y, at z 0 in the parent's space.
        transform.localPosition = new Vector3(Random.Range(-OffsetRange.x, OffsetRange.x), Random.Range(-OffsetRange.y, OffsetRange.y), 0);

        mStateMachine.PushState(StateBlood());
        mStateMachine.PushState(StateDestroying());
    }

    private IEnumerable                     StateBlood()
    {
        yield return UtilityStates.Delay(BloodTime);
        
        Game.Instance.Effect.PlayInjuryEffect(true);
        Game.Instance.Camera.Injury();

        // Waits the remainder so the whole state lasts TotalTIme; with BloodTime 0.5 and TotalTIme
        // 2, that is 1.5 seconds more.
        yield return UtilityStates.Delay(TotalTIme - BloodTime);

    }

    private IEnumerable                     StateDestroying()
    {
        Destroy(gameObject);
        yield return StateMachine.InnerState.OnExit;
    }
    #endregion
}
