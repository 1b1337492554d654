/*
 * Shows a win or lose banner that stays hidden until StateDisplay pops it in.
 */
using UnityEngine;
using System.Collections;

public class ResultTitleOutcome : MonoBehaviour
{
    public UISprite Image;

    void Start()
    {
        Image.gameObject.SetActive(false);
    }

    public void SetWinLose(short win)
    {
        // Any positive value counts as a win, and zero or below as a loss.
        Image.spriteName = win > 0 ? "UIBattle_Win" : "UIBattle_Lose";
    }

    public IEnumerable StateDisplay()
    {
        Image.gameObject.SetActive(true);
        Image.GetComponent<UIRect>().alpha = 0.0f;
        // The banner starts transparent at triple size and bounces and fades to normal over half a
        // second. The delay holds the caller's state until the tween ends.
        Image.transform.localScale = new Vector3(3.0f, 3.0f, 1.0f);
        TweenScale.Begin(Image.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
        TweenAlpha.Begin(Image.gameObject, 0.5f, 1.0f);
        yield return UtilityStates.Delay(0.5f);
    }
}
