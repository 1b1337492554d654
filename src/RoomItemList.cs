/*
 * Shows the list of selectable combat items or arrows and remembers which type is open. Rows are
 * pooled: ClearItem hides every row, and Grab reactivates a hidden row or clones the hidden
 * template under the grid. Each opening fills an empty entry first, then one entry per qualifying
 * skill. Room uses IsVisible and GetItemType to decide whether a bar press swaps or closes the
 * list, and GetSelected to map a clicked row back to its kind.
 */
using UnityEngine;
using DataStructure;
using System;
using System.Collections.Generic;

public class RoomItemList
{
    private UIPanel mItemPanel;
    private UIGrid mGrid;
    private GameObject mItemTemplete;
    private List<RoomItem> mItems = new List<RoomItem>();

    /// <summary>
    /// The type opened last. It is kept after Close, so GetItemType still reports it.
    /// </summary>
    private SkillDataManager.Type mType;
	public RoomItemList() { }

    public void Initialize(Transform root)
    {
        mItemPanel = root.transform.Find("ItemListPanel").GetComponent<UIPanel>();
        mItemPanel.gameObject.SetActive(false);

        mGrid = mItemPanel.transform.Find("ItemList").GetComponent<UIGrid>();
        mItemTemplete = mGrid.transform.Find("Item").gameObject;
        // The template stays inactive, so it is never picked up as a row. Grab clones it and
        // activates each clone.
        mItemTemplete.SetActive(false);
    }

    public bool IsVisible()
    {
        return mItemPanel.gameObject.activeSelf;
    }

    public SkillDataManager.Type GetItemType()
    {
        return mType;
    }

    public RoomItem GetSelected(GameObject selected)
    {
        foreach (RoomItem item in mItems)
        {
            if (item.gameObject == selected)
                return item;
        }

        // Returns null for any object that is not a pooled row.
        return null;
    }

    public void OpenCombatItemList()
    {
        mItemPanel.gameObject.SetActive(true);
        OpenItemList(SkillDataManager.Type.CombatItem);
    }

    public void OpenArrowList()
    {
        mItemPanel.gameObject.SetActive(true);
        OpenItemList(SkillDataManager.Type.Arrow);
    }

    public void Close()
    {
        mItemPanel.gameObject.SetActive(false);
    }

    private void OpenItemList(SkillDataManager.Type type)
    {
        // Only these two types have lists. Any other type leaves the rows unchanged.
        if(type!=  SkillDataManager.Type.CombatItem && type != SkillDataManager.Type.Arrow)
            return;

        mType = type;
        // The account's current kind for this type is used to highlight the matching row.
        UInt16 selectedKind = (type == SkillDataManager.Type.CombatItem) ? LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem : LocalUser.Instance.GetAccount().mPlayerInfo.mArrow;

        ClearItem();

        int length = 0;

        RoomItem empty = Grab();
        empty.SetEmpty();
        empty.SetSelected(selectedKind == 0);
        ++length;

        foreach (KeyValuePair<UInt16, SkillData> skill in SkillDataManager.GetDataList())
        {
            // A skill qualifies when its type matches and its required level is at most the
            // player's skill level. Row order follows the enumeration order of the skill data
            // list.
            if (skill.Value.mType == (UInt16)type && skill.Value.mRequestLevel <= LocalUser.Instance.GetAccount().mPlayerInfo.mSkillLevel)
            {
                RoomItem item = Grab();
                item.Set(skill.Value.mKind, skill.Value.mName, "Icon_" + skill.Value.mResourceName, skill.Value.mMaxAmount);
                item.SetSelected(selectedKind == skill.Value.mKind);
                ++length;
            }
        }

        mGrid.Reposition();

        TweenPosition tween = mGrid.GetComponent<TweenPosition>();
        // The grid starts one row height per entry above its target. For example, 3 rows with a
        // cell height of 80 start 240 units above to.y, so the list drops in by its own height.
        tween.from = new Vector3(0f, tween.to.y + (length * mGrid.cellHeight), 0f);
        tween.ResetToBeginning();
        tween.PlayForward();
        tween.method = UITweener.Method.BounceIn;
    }

    private void ClearItem()
    {
        foreach (RoomItem item in mItems)
        {
            item.gameObject.SetActive(false);
        }
    }

    private RoomItem Grab()
    {
        // Because ClearItem hid every row, rows come back in pool order. The pool grows only when
        // a list needs more rows than any earlier list.
        foreach (RoomItem item in mItems)
        {
            if (!item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(true);
                return item;
            }
        }

        RoomItem newItem = new RoomItem();
        newItem.gameObject = GameObject.Instantiate(mItemTemplete) as GameObject;
        newItem.gameObject.SetActive(true);
        GameUtility.SetParent(newItem.gameObject.transform, mGrid.transform);
        newItem.Initialize();
        mItems.Add(newItem);
        
        return newItem;
    }
}
