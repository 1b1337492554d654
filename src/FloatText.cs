/*
 * Spawns floating labels by cloning the mFloatTextAtom label under its parent: damage numbers with
 * an optional combo line, and green restore amounts.
 */
using UnityEngine;

public class             FloatText : MonoBehaviour
{
    public UILabel mFloatTextAtom;


    public void TweenColonedFinished()
    {
        // UITweener.current is the tween whose finish event is running; destroying it removes only
        // that tween component, not the label object.
        UnityEngine.Object.Destroy(UITweener.current);
    }

    /// <summary>
    /// damage是加上连击奖励之后的总伤害，显示时，要去掉连击奖励
    /// </summary>
    /// <param name="damage"></param>
    /// <param name="comboCount"></param>
    public void ShowFloatDamage(uint damage, ushort comboCount)
    {
        //算出基础伤害
        float baseDamage = (float)damage / (1 + 0.5f * comboCount);

        // For example, damage 300 with combo 2 gives a base of 300 / 2 = 150, so the label shows
        // 150 and the bonus is 150; truncation moves any fraction into the bonus.
        uint intBaseDamage = (uint)baseDamage;

        float bonus = damage - intBaseDamage;

        //新建Float
        GameObject damageText = UnityEngine.Object.Instantiate(mFloatTextAtom.gameObject) as GameObject;
        GameUtility.SetParent(damageText.transform, mFloatTextAtom.transform.parent);
        damageText.gameObject.SetActive(true);
        UILabel label = damageText.GetComponent<UILabel>();
        label.text = intBaseDamage.ToString();

        //显示连击
        if (comboCount > 0)
        {
            // The clone must contain a Combo child with ComboCount and ComboText children; if any
            // of them is missing, this code throws.
            Transform comboTrans = damageText.transform.Find("Combo");

            comboTrans.gameObject.SetActive(true);

            UILabel comboCountLabel = comboTrans.Find("ComboCount").GetComponent<UILabel>();
            UILabel comboTextLabel = comboTrans.Find("ComboText").GetComponent<UILabel>();

            comboCountLabel.text = (comboCount+1).ToString() + "";
            comboTextLabel.text = "+" + bonus.ToString();
        }
    }

    public void ShowFloatRestore(uint restoreAmount)
    {
        //新建Float
        GameObject restoreText = UnityEngine.Object.Instantiate(mFloatTextAtom.gameObject) as GameObject;
        GameUtility.SetParent(restoreText.transform, mFloatTextAtom.transform.parent);
        restoreText.gameObject.SetActive(true);
        UILabel label = restoreText.GetComponent<UILabel>();
        label.text = "+"+ restoreAmount.ToString();
        label.color = new Color(0.3f, 1, 0.4f);
    }
}
