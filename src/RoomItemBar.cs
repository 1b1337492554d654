/*
 * Manages the two equipped-slot buttons, one for combat items and one for arrows. Initialize finds
 * the frames and icons, draws each icon from the account's current kinds, and replaces each
 * button's click handlers with the ones Room passes in. SelectItem highlights whichever frame was
 * pressed, and the two Set methods redraw an icon after the server confirms a choice. MoveIn and
 * MoveOut slide the whole bar with its TweenPosition.
 */
using UnityEngine;
using DataStructure;
using System;

public class RoomItemBar
{
    private Transform mBarRoot;

    private UISprite mCombatItemFrame;
    private UISprite mArrowFrame;

    private UISprite mCombatItemIcon;
    private UISprite mArrowIcon;

    public RoomItemBar() { }

    public void Initialize(Transform root, EventDelegate onPressCombatItem, EventDelegate onPressArrow)
    {
        mBarRoot = root.transform.Find("PanelRoom/ItemSelects");

        mCombatItemFrame = mBarRoot.transform.Find("CombatItem").GetComponent<UISprite>();
        mArrowFrame = mBarRoot.transform.Find("Arrow").GetComponent<UISprite>();
        mCombatItemIcon = mBarRoot.transform.Find("CombatItem/Icon").GetComponent<UISprite>();
        mArrowIcon = mBarRoot.transform.Find("Arrow/Icon").GetComponent<UISprite>();

        UInt16 combatItemKind = LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem;
        // Kind 0 means nothing is equipped and shows the empty icon. Any other kind maps to
        // "Icon_" plus that skill's resource name.
        if (combatItemKind == 0)
        {
            mCombatItemIcon.spriteName = "Icon_Empty";
        }
        else
        {
            SkillData combatItem = SkillDataManager.GetData(combatItemKind);
            mCombatItemIcon.spriteName = "Icon_" + combatItem.mResourceName;
        }

        UInt16 arrowKind = LocalUser.Instance.GetAccount().mPlayerInfo.mArrow;
        if (arrowKind == 0)
        {
            mArrowIcon.spriteName = "Icon_Empty";
        }
        else
        {
            SkillData arrow = SkillDataManager.GetData(arrowKind);
            mArrowIcon.spriteName = "Icon_" + arrow.mResourceName;
        }

        // Clearing first means a repeated Initialize leaves one handler per button instead of
        // stacking them.
        mCombatItemFrame.GetComponent<UIButtonRumble>().onClick.Clear();
        mCombatItemFrame.GetComponent<UIButtonRumble>().onClick.Add(onPressCombatItem);

        mArrowFrame.GetComponent<UIButtonRumble>().onClick.Clear();
        mArrowFrame.GetComponent<UIButtonRumble>().onClick.Add(onPressArrow);
    }

    public void SelectItem(GameObject selected)
    {
        // Passing null, or any object other than the two frames, unhighlights both frames.
        mCombatItemFrame.spriteName = (mCombatItemFrame.gameObject == selected) ? "UIRoom_SkillFrame2" : "UIRoom_SkillFrame";
        mArrowFrame.spriteName = (mArrowFrame.gameObject == selected) ? "UIRoom_SkillFrame2" : "UIRoom_SkillFrame";
    }

    public void SetArrowKind(UInt16 kind)
    {
        // Uses the same kind-0 rule as Initialize, so the empty icon returns when nothing is
        // equipped.
        if (kind == 0)
        {
            mArrowIcon.spriteName = "Icon_Empty";
        }
        else
        {
            SkillData arrow = SkillDataManager.GetData(kind);
            mArrowIcon.spriteName = "Icon_" + arrow.mResourceName;
        }
    }

    public void SetCombatItemKind(UInt16 kind)
    {
        if (kind == 0)
        {
            mCombatItemIcon.spriteName = "Icon_Empty";
        }
        else
        {
            SkillData combatItem = SkillDataManager.GetData(kind);
            mCombatItemIcon.spriteName = "Icon_" + combatItem.mResourceName;
        }
    }

    public void MoveOut()
    {
        mBarRoot.GetComponent<TweenPosition>().PlayReverse();
        // Sets the easing after playback starts: bounce-out when sliding away, bounce-in when
        // returning.
        mBarRoot.GetComponent<TweenPosition>().method = UITweener.Method.BounceOut;
    }

    public void MoveIn()
    {
        mBarRoot.GetComponent<TweenPosition>().PlayForward();
        mBarRoot.GetComponent<TweenPosition>().method = UITweener.Method.BounceIn;
    }
}
