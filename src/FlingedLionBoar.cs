/*
 * When the flight ends, shakes the camera, shows the sound wave and repeats the injury effect
 * every half second; a hit clears that loop but leaves the wave shown.
 */
using System.Collections;
using UnityEngine;

public class FlingedLionBoar : MonoBehaviour
{
    # region Variable
    private Projectile mProjectile;
    
    public GameObject SoundWave;

    private StateMachine mStateMachine = new StateMachine();
    #endregion
    // Update is called once per frame
    void Update()
    { 
        mStateMachine.Update();
    }

    public void Initialize(Vector3 startPosition)
    {
        mProjectile = GetComponent<Projectile>();
        mProjectile.Initialize(startPosition);
        mProjectile.SetFlyEndCallback(OnFlyEnd);
        mProjectile.SetHitCallback(OnHit);
    }

    private void OnFlyEnd(object obj)
    {
        Game.Instance.Camera.Injury();
        SoundWave.gameObject.SetActive(true);

        mStateMachine.PushState(StateBoar());
    }

    private void OnHit(object obj)
    {
        mStateMachine.Clear();
    }

    private IEnumerable StateBoar()
    {
        // Loops with no exit; in this class only OnHit's Clear stops the half-second injury
        // pulses.
        while (true)
        {
            Game.Instance.Effect.PlayInjuryEffect(true);
            yield return UtilityStates.Delay(0.5f);
        }
    }
}
