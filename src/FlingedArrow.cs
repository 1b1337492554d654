/*
 * Aims an arrow projectile from its start position. The screen side picks a mirrored direction.
 * The nearer the start is to the centre, the more the arrow is yawed and the further past centre
 * it lands, with extra offsets on a miss.
 */
using UnityEngine;

public class FlingedArrow : MonoBehaviour
{
    #region Variable
    private Projectile mProjectile;

    public float MaxRotateY = 50f;

    public float MaxTargetOffsetX = 25f;

    public float MissOffestX = 100f;

    public float MissOffestY = 60f;

    public bool IsHit = true;
    #endregion

    #region Operation

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F))
        {
            Initialize(transform.localPosition);
        }
    }

    public void Initialize(Vector3 startPosition)
    {
        float limitX = 1024f;
        float limitY = 576f;

        startPosition.x = Mathf.Clamp(startPosition.x, -limitX, limitX);
        startPosition.y = Mathf.Clamp(startPosition.y, -limitY, limitY);

        mProjectile = GetComponent<Projectile>();

        // Starting at x 512 gives dir -1 and a factor of 0.5, so targetX is -12.5 on a hit, or
        // -112.5 with y 60 on a miss, and the yaw is -25; x 0 counts as the left side.
        float dir = startPosition.x > 0 ? -1 : 1;

        float targetX = dir * (MaxTargetOffsetX * (1 - Mathf.Abs(startPosition.x / limitX))
            + (IsHit ? 0 : MissOffestX));
        float targetY = IsHit ? 0 : MissOffestY;

        float rotateY = dir * MaxRotateY * (1 - Mathf.Abs(startPosition.x / limitX));

        transform.localScale = new Vector3(dir, 1, 1);
        transform.localRotation = Quaternion.Euler(new Vector3(0, rotateY, 0));

        mProjectile.ScreenTarget = new Vector3(targetX, targetY, mProjectile.ScreenTarget.z);        
        mProjectile.Initialize(startPosition);
    }
    #endregion
}
