/*
 * Fills one boss card from a LevelsData: name, lock state, ticket count, member slots, price,
 * button states, up to Sales.Length reward icons and a loaded monster avatar. SetData must run
 * first, because it stores the level and the two callbacks that the Challenge and Join buttons
 * later call with that level. Each reward slot keeps a packed type and sub-kind key, which
 * OnButtonJump unpacks to open the store.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DataStructure;

[Serializable]
public class BossRewardSale
{
	public UISprite Icon;
	public UIButtonRumble ButtonJump;

	/// <summary>
	/// Packed sale key, with the type in the upper 16 bits and the sub kind in the lower 16; 0
	/// marks a slot that SetData did not fill.
	/// </summary>
	public UInt32 mSalePairKind = 0;
}

public class BossOverview : MonoBehaviour
{
	// Unity assignment
	public UILabel Name;
	public UISprite Lock;
	public UIPanel AvatarPanel;
	public Transform AvatarRoot;
	public UISprite BossIcon;
	public UILabel OwnAmount;
	public Transform Persons;
	public UILabel ChallengePrice;
	public UIButtonRumble ButtonChallenge;
	public UIButtonRumble ButtonJoin;
	public BossRewardSale[] Sales = new BossRewardSale[3];

	// Private data
	private BossFight.HandleLevelsData mCallbackCreateSquad = null;
	private BossFight.HandleLevelsData mCallbackJoinSquad = null;
	private LevelsData mLevelsData;

	public void SetData(LevelsData data, BossFight.HandleLevelsData onCreateSquad, BossFight.HandleLevelsData onJoinSquad)
	{
		mLevelsData = data;

		// Set UI
		Name.text = mLevelsData.mName;
		// The card is locked when the player's level is below the requirement or the kind is
		// anything other than 1. A locked card dims the avatar to 0.6 alpha and disables both
		// buttons.
		bool isLocked = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel < mLevelsData.mRequestLevel || mLevelsData.mKind != 1;
		Lock.gameObject.SetActive(isLocked);
		AvatarPanel.alpha = isLocked ? 0.6f : 1.0f;
		GameUtility.SetIconSpriteName(BossIcon, "Icon_Boss_" + mLevelsData.mResourceName);

		// Set own ticket
		UInt16 bossTicket = 0;
		// If the kind has no entry, the ticket count stays 0.
		SingletonMonoBehavior<LocalUser>.Instance.GetBossTicket().TryGetValue(mLevelsData.mKind, out bossTicket);
		OwnAmount.text = bossTicket.ToString();

		// Set person count
		for (int i = 0; i != Persons.childCount; ++i)
		{
			// Shows one person marker per allowed member and hides the remaining children.
			Persons.GetChild(i).gameObject.SetActive(i < mLevelsData.mMaxMembers);
		}

		// Set challenge and join button
		ChallengePrice.text = mLevelsData.mBossStamina.ToString();
		ButtonChallenge.isEnabled = !isLocked;
		// Join is offered only when the level allows more than one member.
		ButtonJoin.isEnabled = mLevelsData.mMaxMembers > 1 && !isLocked;
		ButtonChallenge.GetComponent<UISprite>().spriteName = ButtonChallenge.isEnabled ? "UIStore_ButtonPurchase" : "UIStore_ButtonCancel";
		ButtonJoin.GetComponent<UISprite>().spriteName = ButtonJoin.isEnabled ? "UIStore_ButtonPurchase" : "UIStore_ButtonCancel";

		// Set Sale
		int saleIndex = 0;
		Dictionary<UInt32, UInt32> saleList = new Dictionary<uint, uint>();

		foreach (var saleData in SaleDataManager.GetDataList().Values)
		{
			if (saleData.mBossKind == mLevelsData.mKind)
			{
				// Example: type 2 with sub kind 5 packs to 0x20005.
				UInt32 calcKey = ((UInt32)(saleData.mType) << 16) | saleData.mSubKind;
				// Duplicate type and sub kind pairs take one slot only. Sales has 3 slots, so pairs
				// beyond the third are not shown.
				if (saleList.ContainsKey(calcKey) == false && saleIndex < Sales.Length)
				{
					saleList.Add(calcKey, calcKey);
					Sales[saleIndex].mSalePairKind = calcKey;

					// Check the item type and set sprite
					if (saleData.mType == (int)SaleDataManager.Type.Costume)
					{
						DataStructure.CostumeData costumeData = CostumeDataManager.GetData(saleData.mSubKind);
						if (costumeData.mType == (int)CostumeDataManager.Type.Character)
						{
							GameUtility.SetIconSpriteName(Sales[saleIndex].Icon, "Icon_Char_" + costumeData.mResourceName);
						}
						else if (costumeData.mType == (int)CostumeDataManager.Type.Mount)
						{
							GameUtility.SetIconSpriteName(Sales[saleIndex].Icon, "Icon_Mount_" + costumeData.mResourceName);
						}
						else if (costumeData.mType == (int)CostumeDataManager.Type.Weapon)
						{
							GameUtility.SetIconSpriteName(Sales[saleIndex].Icon, "Icon_Weapon_" + costumeData.mResourceName);
						}
					}
					
					++saleIndex;
				}
			}
		}

		// Save callback
		mCallbackCreateSquad = onCreateSquad;
		mCallbackJoinSquad = onJoinSquad;

		// Begin to load monster
		GameUtility.MonsterAssetLoad(mLevelsData.mMainMonsterKind);
		// The avatar is added in OnMonsterPrepared, once AssetLoader.Prepare reports that the load
		// is done.
		AssetLoader.Prepare(false, OnMonsterPrepared);
	}

	void OnMonsterPrepared(object data)
	{
		// Instantiate
		GameObject[] monsters = GameUtility.MonsterAssetInstantiate(mLevelsData.mMainMonsterKind);

		// Parent to avatar root
		foreach (GameObject monster in monsters)
		{
			GameUtility.SetParent(monster.transform, AvatarRoot);
		}
	}

	public void OnButtonJump()
	{
		foreach (BossRewardSale sale in Sales)
		{
			// UIButtonRumble.current identifies which slot's button was pressed; slots left
			// unfilled (key 0) do nothing.
			if (sale.ButtonJump == UIButtonRumble.current && sale.mSalePairKind != 0)
			{
				// Reverses the packing in SetData, so 0x20005 gives type 2 and sub kind 5. Only
				// costume types open the store.
				UInt16 itemType = (UInt16)(sale.mSalePairKind >> 16);
				UInt16 itemSubKind = (UInt16)(sale.mSalePairKind);
				if (itemType == (int)SaleDataManager.Type.Costume)
				{
					Store.Show(Store.Category.Costume, itemSubKind);
				}
			}
		}
	}

	public void OnButtonChallenge()
	{
		// The callback is null until SetData runs, so a press before that does nothing.
		if (mCallbackCreateSquad != null)
		{
			mCallbackCreateSquad(mLevelsData);
		}
	}

	public void OnButtonJoin()
	{
		if (mCallbackJoinSquad != null)
		{
			mCallbackJoinSquad(mLevelsData);
		}
	}
}
