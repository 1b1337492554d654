/*
 * Wraps one row of the item list. Initialize caches the row's background, name, count and icon
 * widgets, and gameObject must be assigned before it runs. Set and SetEmpty fill those widgets,
 * and GetKind reports the row's kind for the packet sent on click.
 */
using UnityEngine;
using DataStructure;
using System;

public class RoomItem
{
    public GameObject gameObject;

    private UInt16 mKind;
    private UISprite mBackground;
    private UILabel mName;
    private UILabel mAmount;
    private UISprite mIcon;

    public RoomItem() { }

    public void Initialize()
    {
        mBackground = gameObject.GetComponent<UISprite>();
        mName = gameObject.transform.Find("Name").GetComponent<UILabel>();
        mAmount = gameObject.transform.Find("Count").GetComponent<UILabel>();
        mIcon = gameObject.transform.Find("Icon").GetComponent<UISprite>();
    }

    public void SetEmpty()
    {
        // Kind 0 marks the empty row. RoomItemList highlights that row when the account's stored
        // kind is 0.
        mKind = 0;
        mName.text = TextDataManager.GetData(0);
        mAmount.text = string.Empty;
        mIcon.spriteName = "Icon_Empty";
    }

    public void Set(UInt16 kind, string name, string spriteName, UInt16 amount)
    {
        mKind = kind;
        mName.text = name;
        mAmount.text = amount.ToString();
        mIcon.spriteName = spriteName;
    }

    public void SetSelected(bool value)
    {
        // The background sprite is the only visual change for selection.
        mBackground.spriteName = value ? "UIRoom_ItemBG2" : "UIRoom_ItemBG";

    }

    public UInt16 GetKind()
    {
        return mKind;
    }
}
