/*
 * Builds a two-column loot results table for one of three match types and then reveals it. Each
 * Set*Loot method sets the column titles and icons and adds rows through AddRow. It then places
 * the total below those rows with SetTotal. Both AddRow and SetTotal lay items out from the count
 * in mItems, so rows stack 50 units apart. DisplayTitle hides the rows and total and fades this
 * object in, and StateDisplay then slides each row and the total in from the right. Set*Loot calls
 * add rows without clearing earlier ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DataStructure;

public class ResultLootInfo : MonoBehaviour
{
	public GameObject			ItemTemplete;
	public ResultLootItem		Total;

	public UILabel				BossStamina;
	public UILabel[]			ColumnTitle = new UILabel[2];
	public UISprite[]			Icon = new UISprite[2];
	public UISprite[]			BossIcon = new UISprite[2];
	public UISprite[]			Mask = new UISprite[2];

	private List<ResultLootItem>	mItems = new List<ResultLootItem>();

	/// <summary>
	/// Rows pass -1 for a column that does not apply, which shows as a dash, and the totals sum
	/// only the fields that do apply.
	/// </summary>
	public void	SetPVPLoot (PVPResult result)
	{
		ColumnTitle [0].text = "积分";
		ColumnTitle [1].text = "金币";
		Icon [0].gameObject.SetActive (false);

		AddRow ("基础",			result.mBasePoints,			result.mBaseCoins);
		AddRow ("爆头加成",		-1,							result.mHeadshotCoins);
		AddRow ("连击加成",		-1,							result.mComboCoins);
		AddRow ("装备加成",		result.mEquipmentPoints,	result.mEquipmentCoins);
		AddRow ("连胜奖励",		result.mStreakPoints,		-1);

		SetTotal (result.mBasePoints         + result.mEquipmentPoints + result.mStreakPoints,
		          result.mBaseCoins + result.mHeadshotCoins + result.mComboCoins + result.mEquipmentCoins);

		if (result.mReserved == 0)
			if (result.mWin != 0) {
				BossStamina.gameObject.SetActive (true);
				if (result.mBossStamina == 0)
					BossStamina.text = "Max";
				else
					BossStamina.text = "+1";
			}
	}

	public void	SetHuntLoot (HuntResult result)
	{
		ColumnTitle [0].text = "兑换券";
		ColumnTitle [1].text = "金币";
		Icon [0].spriteName = "UIPrice_HuntPoint";
		BossIcon [0].gameObject.SetActive (false);
		Mask [0].gameObject.SetActive (false);

		AddRow ("基础",			result.mHuntPoints,			result.mBaseCoins);
		AddRow ("装备加成",		-1,							result.mEquipmentCoins);

		SetTotal (result.mHuntPoints,
		          result.mBaseCoins + result.mEquipmentCoins);
	}

	public void	SetBossLoot (BossResult result)
	{
		ColumnTitle [0].text = "碎片";
		ColumnTitle [1].text = "金币";
		Icon [0].spriteName = "UIPrice_BossTicket";
		// The boss icon sprite name is built from the resource name of the level's data.
		LevelsData data = LevelsDataManager.GetData(result.mLevel);
		GameUtility.SetIconSpriteName(BossIcon[0], "Icon_Boss_" + data.mResourceName);

		AddRow ("基础",			result.mBossTickets,		result.mBaseCoins);
		AddRow ("装备加成",		-1,							result.mEquipmentCoins);

		SetTotal (result.mBossTickets,
		          result.mBaseCoins + result.mEquipmentCoins);
	}

	private void		AddRow (string rowName, long column1, long column2)
	{
		// The template is kept inactive so it never shows as a row itself, and each clone is
		// activated on its own.
		if (ItemTemplete.activeSelf)
			ItemTemplete.gameObject.SetActive (false);

		ResultLootItem	item = (Instantiate (ItemTemplete) as GameObject).GetComponent<ResultLootItem>();
		GameUtility.SetParent (item.transform, ItemTemplete.transform.parent);
		item.gameObject.SetActive (true);
		item.Name.text = rowName;
		// Negative values mark a column as not applicable and show as a dash instead of a number.
		item.Column1.text = (column1 < 0) ? "-" : column1.ToString ();
		item.Column2.text = (column2 < 0) ? "-" : column2.ToString ();
		// The position is taken before the item is added, so row n (counting from 0) sits at y =
		// -50n, and the third row sits at -100.
		item.transform.localPosition = new Vector3 (0, -50 * mItems.Count, 0);
		
		mItems.Add (item);
	}

	private void		SetTotal (long column1, long column2)
	{
		Total.Column1.text = (column1 < 0) ? "-" : column1.ToString ();
		Total.Column2.text = (column2 < 0) ? "-" : column2.ToString ();
		// The total sits 20 units below the next free row slot, so with five rows y = -50*5 - 20 =
		// -270.
		Total.transform.localPosition = new Vector3 (0, -50 * mItems.Count - 20, 0);
	}

	// Animation for loot to dislay up.
	public IEnumerable	StateDisplay ()
	{
		// Each row starts 400 units to the right and fully transparent, then moves back to its
		// laid-out spot and fades in over 0.5 seconds.
		foreach (ResultLootItem item in mItems)
		{
			item.gameObject.SetActive (true);
			item.transform.localPosition += new Vector3 (400, 0, 0);
			item.GetComponent<UIRect>().alpha = 0;

			TweenPosition	tp = TweenPosition.Begin (item.gameObject, 
			                                          0.5f,
			                                          item.transform.localPosition - new Vector3 (400, 0, 0));
			tp.method = UITweener.Method.BounceIn;
			TweenAlpha.Begin (item.gameObject, 0.5f, 1.0f);

			// Yielding this delay reveals the rows one after another, and the caller must iterate
			// the enumerable to drive the sequence.
			yield return UtilityStates.Delay (0.5f);
		}

		// The total uses the same slide-and-fade, with no delay after it.
		Total.gameObject.SetActive (true);
		Total.transform.localPosition += new Vector3 (400, 0, 0);
		Total.GetComponent<UIRect>().alpha = 0;
		
		TweenPosition totalTween = TweenPosition.Begin (Total.gameObject,
		                                          0.5f,
		                                          Total.transform.localPosition - new Vector3 (400, 0, 0));
		totalTween.method = UITweener.Method.BounceIn;
		TweenAlpha.Begin (Total.gameObject, 0.5f, 1.0f);
	}

	public void			DisplayTitle ()
	{
		// Rows and total are hidden here so that StateDisplay can reveal them later.
		Total.gameObject.SetActive (false);
		foreach (ResultLootItem item in mItems)
			item.gameObject.SetActive (false);

		this.gameObject.SetActive (true);
		this.GetComponent<UIRect> ().alpha = 0;
		TweenAlpha.Begin (this.gameObject, 0.3f, 1.0f);
	}
}
