/*
 * Flies to a point with its trail shown, then plays its burst particle system for that system's
 * duration, then destroys itself; Initialize pushes these three states in order.
 */
using UnityEngine;
using System.Collections;

public class ShootingStar : MonoBehaviour
{
    public ParticleSystem   Trail;
    public ParticleSystem   Bomb;
    private StateMachine    mStateMachine   = new StateMachine();

    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {
        mStateMachine.Update();
    }

    public void Initialize(Vector3 endPosition, float length)
    {
        mStateMachine.PushState(StateFlying(endPosition, length));
        mStateMachine.PushState(StateExplosion());
        mStateMachine.PushState(StateDestroying());
    }

    private IEnumerable     StateFlying(Vector3 endPosition, float length)
    {
        Trail.gameObject.SetActive(true);

        // The eased move and the wait both use length, so the trail hides as the star arrives.
        TweenPosition tp = TweenPosition.Begin(gameObject, length, endPosition);
        tp.method = UITweener.Method.EaseOut;

        yield return UtilityStates.Delay(length);

        Trail.gameObject.SetActive(false);
    }

    private IEnumerable     StateExplosion()
    {
        Bomb.gameObject.SetActive(true);

        // Waits the particle system's configured duration, so the burst is hidden once one cycle
        // ends.
        yield return UtilityStates.Delay(Bomb.duration);

        Bomb.gameObject.SetActive(false);
    }

    private IEnumerable     StateDestroying()
    {
        Destroy(gameObject);
        yield return StateMachine.InnerState.OnExit;
    }
}
