/*
 * Wraps a Projectile as a bee: a hit swaps the whole bee for two halves that drift apart, and the
 * end of the flight spawns a blind overlay under the game root. Initialize must run first, since
 * it finds the Projectile and registers both callbacks.
 */
using UnityEngine;

public class FlingedBee : MonoBehaviour {

    #region Variable
    public GameObject AlivePart;

    public GameObject DeadLeftPart;

    public GameObject DeadRightPart;

    public GameObject BlindTemplate;

    private Projectile mProjectile;

    public float DetachSpeed = 200;

    public float SightLimitingDuration = 3f;

    /// <summary>
    /// Each half has its own machine and both are updated every frame, so the two halves move
    /// during the same frames.
    /// </summary>
    private StateMachine mStateMachineDeachLeft = new StateMachine();

    private StateMachine mStateMachineDeachRight = new StateMachine();

    #endregion

    // Update is called once per frame
    void Update()
    {
        mStateMachineDeachLeft.Update();
        mStateMachineDeachRight.Update();
    }

    public void Initialize(Vector3 startPosition)
    {
        AlivePart.gameObject.SetActive(true);
        DeadLeftPart.gameObject.SetActive(false);
        DeadRightPart.gameObject.SetActive(false);

        mProjectile = GetComponent<Projectile>();
        mProjectile.Initialize(startPosition);
        mProjectile.SetHitCallback(OnHitBee);
        mProjectile.SetFlyEndCallback(OnBeeSting);
    }

    private void OnHitBee(object obj)
    {
        AlivePart.gameObject.SetActive(false);
        DeadLeftPart.gameObject.SetActive(true);
        DeadRightPart.gameObject.SetActive(true);

        // The halves move at DetachSpeed in opposite x directions with zero gravity, for as long
        // as the Projectile takes to fall off.
        mStateMachineDeachLeft.PushState(
            Movement.FreeFall(DeadLeftPart.gameObject, new Vector3(-DetachSpeed, 0, 0)
              , mProjectile.FallOffDuration, Vector3.zero));

        mStateMachineDeachRight.PushState(
            Movement.FreeFall(DeadRightPart.gameObject, new Vector3(DetachSpeed, 0, 0)
              , mProjectile.FallOffDuration, Vector3.zero));
    }

    private void OnBeeSting(object obj)
    {
        GameObject go = Instantiate(BlindTemplate) as GameObject;
        GameUtility.SetParent(go.transform, Game.Instance.transform);

        Blind blind = go.GetComponent<Blind>();
        blind.Initialize(SightLimitingDuration);
    }
}
