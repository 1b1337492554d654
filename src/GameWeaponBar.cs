/*
 * Places the bow and arrow overlay as the player aims, and picks the aim effect animation for the
 * equipped special arrow. SetOffset and Aiming both feed UpdateTransform. Release, Reload and
 * SetArrow toggle the bow, arrow and effect for each shot.
 */
using UnityEngine;
using System;

public class GameWeaponBar : MonoBehaviour
{
    static Rect mBowRange = new Rect(-1024, -300, 137, 40);
    static Rect mArrowRange = new Rect(17, 58, 63, 11);
    static Vector2 mAimOffset = new Vector2(-250, -150);

    public Transform mBow;
    public Transform mArrow;

    public UISprite mEffect;

    private Single mAiming;
    private Vector2 mOffset = Vector2.zero;

    void Start()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Arrow 0 hides the effect. Other subtypes only set the animation prefix, and SetArrow or
    /// HuntArrowActive show it.
    /// </summary>
    public void SetSkillArrow(UInt16 arrow)
    {
        if (arrow != 0)
        {
            DataStructure.SkillData skill = SkillDataManager.GetData(arrow);
            if (skill.mSubTypes == (Byte)SkillDataManager.SubType.IceArrow)
            {
                mEffect.spriteName = "UIBattle_IceAimEffect_0";
                mEffect.GetComponent<UISpriteAnimation>().namePrefix = "UIBattle_IceAimEffect_";
            }
            else if (skill.mSubTypes == (Byte)SkillDataManager.SubType.PoisonArrow)
            {
                mEffect.spriteName = "UIBattle_PoisonAimEffect_0";
                mEffect.GetComponent<UISpriteAnimation>().namePrefix = "UIBattle_PoisonAimEffect_";
            }
            else if (skill.mSubTypes == (Byte)SkillDataManager.SubType.FIreArrow)
            {
                mEffect.spriteName = "UIBattle_FireAimEffect_0";
                mEffect.GetComponent<UISpriteAnimation>().namePrefix = "UIBattle_FireAimEffect_";
            }
            else if (skill.mSubTypes == (Byte)SkillDataManager.SubType.ShakeArrow)
            {
                mEffect.spriteName = "UIBattle_ShakeAimEffect_0";
                mEffect.GetComponent<UISpriteAnimation>().namePrefix = "UIBattle_ShakeAimEffect_";
            }
        }
        else
        {
            mEffect.gameObject.SetActive(false);
        }
    }

    public void SetHuntArrow()
    {
        mEffect.spriteName = "UIBattle_FireAimEffect_0";
        mEffect.GetComponent<UISpriteAnimation>().namePrefix = "UIBattle_FireAimEffect_";
    }

    public void SetActive(Boolean active)
    {
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Parents the given object under mBow so it moves with the bow.
    /// </summary>
    public void AttachWeaponObject(GameObject go)
    {
        GameUtility.SetParent(go.transform, mBow);
    }

    public void SetOffset(Vector2 offset)
    {
        mOffset = offset;
        UpdateTransform();
    }

    public void Aiming(Single pecent)
    {
        mAiming = pecent;
        UpdateTransform();
    }

    /// <summary>
    /// The bow rests at the centre of mBowRange, (-955.5, -280). An offset of plus or minus 1 moves
    /// it to the rect's edges, with x mirrored, and full aim adds (-250, -150). The arrow slides
    /// from (80, 69) at aim 0 to (17, 58) at aim 1.
    /// </summary>
    protected void UpdateTransform()
    {
        transform.localPosition = new Vector3(
            mBowRange.center.x - mOffset.x * mBowRange.width * 0.5f + mAiming * mAimOffset.x,
            mBowRange.center.y + mOffset.y * mBowRange.height * 0.5f + mAiming * mAimOffset.y,
            0
        );

        mArrow.localPosition = new Vector3(
            mArrowRange.xMax - mAiming * mArrowRange.width,
            mArrowRange.yMax - mAiming * mArrowRange.height,
            0
        );
    }

    /// <summary>
    /// Hides bow and arrow after the shot until Reload.
    /// </summary>
    public void Release()
    {
        mBow.gameObject.SetActive(false);
        mArrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows bow and arrow again, hides the effect and zeroes aim, which also rewrites both
    /// positions.
    /// </summary>
    public void Reload()
    {
        mBow.gameObject.SetActive(true);
        mArrow.gameObject.SetActive(true);
        mEffect.gameObject.SetActive(false);
        Aiming(0);
    }

    /// <summary>
    /// A non-zero kind only shows the effect; 0 leaves it as it is.
    /// </summary>
    public void SetArrow(UInt16 arrowKind)
    {
        if (arrowKind != 0)
        {
            mEffect.gameObject.SetActive(true);
        }
    }

    public void HuntArrowActive()
    {
        mEffect.gameObject.SetActive(true);
    }
}
