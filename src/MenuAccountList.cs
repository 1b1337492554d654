/*
 * Shows the district leaderboard window: the current district's name, icon and countdown to the
 * next generation, a pooled list of player rows, and the last period's placement with its rewards
 * and a receive button. Other code marks the district or last-district data as changed through
 * static flags, and Update redraws the matching part on the next frame. Rows come from a pool that
 * grows as needed and never shrinks. The reward strip fills up to three slots and centers them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class DistrictRewardItem
{
  public Transform            Root;
  public UISprite             Icon;
  public UILabel              Text;
}

public class AccountList : MonoBehaviour
{
  public GameObject           ItemTemplate;
  public UIScrollView         ScrollView;
  public UISprite             DistrictIcon;
  public UILabel              DistrictName;
  public UILabel              Countdown;
  public UISprite             LastDistrictIcon;
  public UILabel              LastDistricIndex;
  public UIButtonRumble       ButtonRewardReceive;
  public UILabel              RewardReceiveText;

  /// <summary>
  /// SetDistrictReward fills these slots in order and hides the unused ones.
  /// </summary>
  public DistrictRewardItem[] Rewards = new DistrictRewardItem[3];


  TweenScale                  mClosing;
  List<AccountListItem>       mItems = new List<AccountListItem>();
  float                       mTimer;
  long                        mNextGenerationTime;

  /// <summary>
  /// Start true so the first Update draws both parts; static so the setters work without a
  /// reference to the window.
  /// </summary>
  static bool                 mDistrictDirty = true;
  static bool                 mLastDistrictDirty = true;


  void Update()
  {
    if(mDistrictDirty) RefreshDistrict();
    if(mLastDistrictDirty) RefreshLastDistrict();

    UpdateCountDown();
  }

  public void OnButtonEntrance()
  {
    if(gameObject.activeSelf) OnButtonClose();
    else{
      gameObject.SetActive(true);

      RefreshDistrict();
      RefreshLastDistrict();
    }
  }

  public void OnButtonClose()
  {
    gameObject.SetActive(false);
    foreach(AccountListItem item in mItems)
      item.gameObject.SetActive(false);
  }

  public void OnButtonRewardReceive()
  {
    var forward = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
    NetPacket np = new NetPacket();
    np.Push((ushort)UserMessage.DistrictRewardReceive);
    np.UpdateHeader();

    forward.Send(np);
  }


  public void UpdateCountDown()
  {
    mTimer += Time.deltaTime;
    // Updates the countdown once per second. Subtracting 1 instead of resetting to zero keeps the
    // leftover fraction, so the updates stay on a steady beat.
    if(mTimer > 1.0f){
      mTimer -= 1.0f;
      Countdown.text = GameUtility.ToSpanString((mNextGenerationTime - Timer.GetServerTime()) * 10000000L);
    }
  }


  static public void SetDistrictChanged()
  {
    mDistrictDirty = true;
  }

  static public void SetLastDistructChanged()
  {
    mLastDistrictDirty = true;
  }


  void RefreshDistrict()
  {
    mNextGenerationTime = LocalUser.District.GetNextGenerationTime();

    var rank = LocalUser.District.GetRank();
    // Text keys for ranks count downward from TEXT_DISTRICT_RANK_0, so rank 2 reads the key two
    // below it.
    DistrictName.text = TextDataManager.GetData((ushort)(Defines.TextKind.TEXT_DISTRICT_RANK_0 - rank)) + "战区";
    DistrictIcon.spriteName = "District_" + rank;

    var players = Leaderboard.GetDistrictPlayers();
    int index = 0;

    // Every row goes back to the pool first, so the rows shown are the new list's.
    foreach(AccountListItem item in mItems) item.gameObject.SetActive(false);
    foreach(var account in players){
      var newOne = Grab();
      // Rows are numbered from 1 and placed 180 apart starting at 300, so the third row sits at
      // -60.
      newOne.Initialize(account, index + 1);

      var position = newOne.transform.localPosition;
      position.y = 300f - index * 180f;
      newOne.transform.localPosition = position;

      newOne.gameObject.SetActive(true);

      ++index;
    }

    ScrollView.ResetPosition();

    mDistrictDirty = false;
  }

  /// <summary>
  /// Returns the first inactive pooled row, or creates, registers and parents a new one when every
  /// row is in use.
  /// </summary>
  private AccountListItem Grab()
  {
    foreach(AccountListItem item in mItems){
      if(!item.gameObject.activeSelf){
        return item;
      }
    }

    var newOne = (GameObject)Instantiate(ItemTemplate);
    var newItem = newOne.GetComponent<AccountListItem>();
    mItems.Add(newItem);

    GameUtility.SetParent(newOne.transform, ScrollView.transform);

    return newItem;
  }

  private void RefreshLastDistrict()
  {
    var lastIndex = LocalUser.District.GetLastIndex();
    // A last index of 0 is treated as not placed: the icon and all rewards are hidden, and the
    // button is disabled.
    if(lastIndex == 0){
      LastDistrictIcon.gameObject.SetActive(false);
      LastDistricIndex.text = "未上榜";
      ButtonRewardReceive.isEnabled = false;
      RewardReceiveText.text = "领取";

      for(int i = 0; i < Rewards.Length; ++i) Rewards[i].Root.gameObject.SetActive(false);
    } else {
      var lastRank = LocalUser.District.GetLastRank();

      LastDistrictIcon.gameObject.SetActive(true);

      LastDistrictIcon.spriteName = "District_" + lastRank;
      LastDistricIndex.text = lastIndex.ToString();
      SetDistrictReward(lastRank, lastIndex);

      // The button stays enabled until the reward is received, and the sprite below follows that
      // state.
      ButtonRewardReceive.isEnabled = !LocalUser.District.GetRewardReceived();
      RewardReceiveText.text = ButtonRewardReceive.isEnabled ? "领取" : "已领取";
    }

    ButtonRewardReceive.GetComponent<UISprite>().spriteName = 
      ButtonRewardReceive.isEnabled ? "UIStore_ButtonPurchase" : "UIStore_ButtonCancel";

    mLastDistrictDirty = false;
  }

  /// <summary>
  /// Fills slots in this order: an ingot amount for first place, then the costume when the index is
  /// within mCostumeOrder, then the coin amount of the first span that holds the index. Each step
  /// is skipped once all slots are used.
  /// </summary>
  private void SetDistrictReward(ushort rank, ushort index)
  {
    int rewardIndex = 0;

    var data = DistrictRewardDataManager.GetData(rank);
    if(data != null){

      if(index == 1 && rewardIndex < Rewards.Length){
        Rewards[rewardIndex].Icon.atlas = Resources.Load("Atlases/UIAtlas", typeof(UIAtlas)) as UIAtlas;
        Rewards[rewardIndex].Icon.spriteName = "UIPrice_Ingot";
        Rewards[rewardIndex].Text.text = data.mFirstPlaceSpecial.ToString();

        ++rewardIndex;
      }

      if(data.mCostume != 0 && index <= data.mCostumeOrder && rewardIndex < Rewards.Length){
        Rewards[rewardIndex].Icon.atlas = Resources.Load("Atlases/IconAtlas", typeof(UIAtlas)) as UIAtlas;
        var costumeData = CostumeDataManager.GetData(data.mCostume);
        if(costumeData != null){
          if(costumeData.mType == (int)CostumeDataManager.Type.Character) GameUtility.SetIconSpriteName(Rewards[rewardIndex].Icon, "Icon_Char_" + costumeData.mResourceName);
          else if(costumeData.mType == (int)CostumeDataManager.Type.Mount) GameUtility.SetIconSpriteName(Rewards[rewardIndex].Icon, "Icon_Mount_" + costumeData.mResourceName);
          else if(costumeData.mType == (int)CostumeDataManager.Type.Weapon) GameUtility.SetIconSpriteName(Rewards[rewardIndex].Icon, "Icon_Weapon_" + costumeData.mResourceName);
        }

        Rewards[rewardIndex].Text.text = "7天";

        ++rewardIndex;
      }

      foreach(var span in data.mSpans){
        if(index >= span.mLower && index <= span.mHigher){

          if(rewardIndex < Rewards.Length){
            Rewards[rewardIndex].Icon.atlas = Resources.Load("Atlases/UIAtlas", typeof(UIAtlas)) as UIAtlas;
            Rewards[rewardIndex].Icon.spriteName = "UIPrice_Coin";
            Rewards[rewardIndex].Text.text = span.mCoin.ToString();

            ++rewardIndex;

            break;
          }

        }
      }
    }


    // Centers the shown slots around x = 0. With 3 slots the offset is -180, giving positions
    // -180, 0 and 180; with 1 slot the offset is 0.
    var trueOffsetX = 0.0f - 180f * (rewardIndex - 1) * 0.5f;
    for(int i = 0; i < Rewards.Length; ++i){
      if(i < rewardIndex){
        Rewards[i].Root.gameObject.SetActive(true);
        Rewards[i].Root.localPosition = new Vector3(trueOffsetX + i * 180f, 0, 0);
      } else {
        Rewards[i].Root.gameObject.SetActive(false);
      }
    }
  }
}
