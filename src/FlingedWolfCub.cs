/*
 * When the flight ends, shakes the camera, shows the screen effect and the blood, and switches the
 * sprite; a hit hides only the screen effect.
 */
using UnityEngine;

public class FlingedWolfCub : MonoBehaviour
{
    #region Variable
    public GameObject Blood;

    public GameObject ScreenEffect;

    private Projectile mProjectile;

    #endregion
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
        ScreenEffect.gameObject.SetActive(true);

        GetComponent<UISprite>().spriteName = "WolfCub_1";
        Blood.gameObject.SetActive(true);
    }

    private void OnHit(System.Object data)
    {
        ScreenEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Nothing in this class calls it; it hides the blood that OnFlyEnd turned on.
    /// </summary>
    public void OnBloodEnd()
    {
        Blood.gameObject.SetActive(false);
    }
}
