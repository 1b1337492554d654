/*
 * Sets up the ScreenMask on this object and hides the screen effect once the mask is wiped away.
 */
using UnityEngine;

public class FoxTail : MonoBehaviour {
    #region Variable
    public GameObject ScreenEffect;

    private ScreenMask mScreenMask;
    #endregion

    #region Operation
    public void Initialize()
    {
        mScreenMask = GetComponent<ScreenMask>();
        mScreenMask.Initialize();
        mScreenMask.SetWipeCallback(OnHit);
    }

    private void OnHit(object obj)
    {
        ScreenEffect.gameObject.SetActive(false);
    }
    #endregion
}
