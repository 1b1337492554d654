/*
 * Receives a battle result from the server, applies its rewards to the local user, then animates a
 * result screen for it. Read is static and keeps the parsed result in static fields, so it must
 * run before the scene's Start. Start calls Initialize to set up the panels for the stored type,
 * then pushes two coroutine states that unroll the scroll and reveal the numbers. Info components
 * receive this object during the reveal, and ResultHuntInfo uses it to push its running score into
 * the hunt title. Button handlers then choose the next scene or send a streak-resume request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Result : MonoBehaviour {
  public enum Type {  // only one will be sent from server
    PVP,    // pvp match results
    HUNT,   // hunt mode results
    BOSS,   // boss mode results
  }
  /// <summary>
  /// Only the result matching mType is filled by the latest Read. The others may be null, or may
  /// still hold an earlier result, because these fields are static.
  /// </summary>
  private static DataStructure.PVPResult mPVPResult;
  private static DataStructure.HuntResult mHuntResult;
  private static DataStructure.BossResult mBossResult;
  private static List<DataStructure.HuntRecord> mHuntRecords;
  private static List<DataStructure.BossDamage> mBossDamages;
  /// <summary>
  /// Set from the ModifyExp return value in the latest Read and reported unchanged by GetOutcome.
  /// </summary>
  private static bool mLevelUp;
 
  public UIPanel ScrollRoot;
  public Transform ScrollLeft;
  public Transform ScrollRight;
  public UIPanel Window;
  public UIPanel Buttons;
  public UIButtonRumble ButtonResumeStreak;
  public ResultTitleOutcome TitleOutcome;
  public ResultTitleHunt TitleHunt;
  public ResultPortrait PortraitLeft;
  public ResultPortrait PortraitRight;
  public ResultPVPInfo PVPInfo;
  public ResultBossInfo BossInfo;
  public ResultHuntInfo HuntInfo;
  public ResultLootInfo LootInfo;
  public UILabel StoreText;
  public UISprite AmountIcon;
  public UISprite AmountBossIcon;
  public UISprite AmountMask;
  public UILabel Amount;
  public GameObject ParticleEffectTemplate;
  public GameObject TrackTemplate;
  public GameObject FloatTextTemplate;
  private GameObject mParticleEffect;

  /// <summary>
  /// Static so that the type chosen by Read is still available when the result scene's components
  /// start.
  /// </summary>
  private static Type mType = Type.PVP;
  private StateMachine mStateMachine = new StateMachine();

  /// <summary>
  /// Initialize runs before the states are pushed because it fills and hides the info panels that
  /// those states later animate in.
  /// </summary>
  void Start() {
    Initialize();
    mStateMachine.PushState(StateUnroll());
    mStateMachine.PushState(StateRevealingPoints());
  }

  void Update() {
    mStateMachine.Update();
  }

  /// <summary>
  /// Reads a ushort type, then a body specific to that type. For HUNT and BOSS the body is a result
  /// header whose count field says how many records follow directly after it, so these reads must
  /// stay in this order. A type outside the three enum values reads nothing more and leaves the
  /// stored results and local totals untouched.
  /// </summary>
  public static void Read(BinaryReader br) {
    ushort type = br.ReadUInt16();
    mType = (Type)type;

    if (mType == Type.PVP) {
      mPVPResult = new DataStructure.PVPResult();
      mPVPResult.Read(br);

      // update local info
      ModifyPVPPoint(mPVPResult.mBasePoints + mPVPResult.mStreakPoints + mPVPResult.mEquipmentPoints);
      // The PVP coin reward adds four parts, e.g. 20 base + 5 headshot + 3 combo + 2 equipment
      // credits 30. GetOutcome does not report the headshot and combo parts.
      SingletonMonoBehavior<LocalUser>.Instance.ModifyCoin(mPVPResult.mBaseCoins + mPVPResult.mHeadshotCoins + mPVPResult.mComboCoins + mPVPResult.mEquipmentCoins);
      mLevelUp = SingletonMonoBehavior<LocalUser>.Instance.ModifyExp((int)mPVPResult.mExp);
      // Boss stamina is applied only when the result carries a value greater than zero.
      if (mPVPResult.mBossStamina > 0) {
        SingletonMonoBehavior<LocalUser>.Instance.ModifyBossStamina((short)mPVPResult.mBossStamina);
      }
    }
    else if (mType == Type.HUNT) {
      mHuntResult = new DataStructure.HuntResult();
      mHuntRecords = new List<DataStructure.HuntRecord>();
      mHuntResult.Read(br);

      // The record count comes from the header just read, and each record is read straight after
      // the previous one.
      for (int i = 0; i < mHuntResult.mNumHuntRecords; ++i) {
        DataStructure.HuntRecord record = new DataStructure.HuntRecord();
        record.Read(br);
        mHuntRecords.Add(record);
      }

      // update local info
      SingletonMonoBehavior<LocalUser>.Instance.ModifyHuntPoint((short)mHuntResult.mHuntPoints);
      // Hunt and boss coin rewards are only base plus equipment coins.
      SingletonMonoBehavior<LocalUser>.Instance.ModifyCoin(mHuntResult.mBaseCoins + mHuntResult.mEquipmentCoins);
      mLevelUp = SingletonMonoBehavior<LocalUser>.Instance.ModifyExp((int)mHuntResult.mExp);
    }
    else if (mType == Type.BOSS) {
      mBossResult = new DataStructure.BossResult();
      mBossDamages = new List<DataStructure.BossDamage>();
      mBossResult.Read(br);

      for (int i = 0; i < mBossResult.mNumBossDamages; ++i) {
        DataStructure.BossDamage damage = new DataStructure.BossDamage();
        damage.Read(br);
        mBossDamages.Add(damage);
      }

      // update local info
      SingletonMonoBehavior<LocalUser>.Instance.ModifyBossTicket(mBossResult.mLevel, (short)mBossResult.mBossTickets);
      SingletonMonoBehavior<LocalUser>.Instance.ModifyCoin(mBossResult.mBaseCoins + mBossResult.mEquipmentCoins);
      mLevelUp = SingletonMonoBehavior<LocalUser>.Instance.ModifyExp((int)mBossResult.mExp);
    }
  }

  /// <summary>
  /// Adds the gain to every entry in the district's account list whose ID equals the local
  /// account's ID. The caller passes base + streak + equipment points, e.g. 10 + 4 + 2 adds 16.
  /// </summary>
  private static void ModifyPVPPoint(uint diff) {
    foreach (DataStructure.AccountGeneralInfo info in LocalUser.District.GetAccounts()) {
      if (info.mAccountID == SingletonMonoBehavior<LocalUser>.Instance.GetAccountID()) {
        info.mPoints += diff;
      }
    }
  }

  /// <summary>
  /// Returns base coins, equipment coins and experience for the current type, and zeros for any
  /// other type value. For PVP, coin excludes the headshot and combo coins that Read credited.
  /// </summary>
  public static void GetOutcome(out int coin, out int coinBonus, out int experience, out bool levelUp) {
    coin = 0;
    coinBonus = 0;
    experience = 0;
    levelUp = mLevelUp;

    if (mType == Type.PVP) {
      coin = (int)mPVPResult.mBaseCoins;
      coinBonus = (int)mPVPResult.mEquipmentCoins;
      experience = (int)mPVPResult.mExp;
    }
    else if (mType == Type.HUNT) {
      coin = (int)mHuntResult.mBaseCoins;
      coinBonus = (int)mHuntResult.mEquipmentCoins;
      experience = (int)mHuntResult.mExp;
    }
    else if (mType == Type.BOSS) {
      coin = (int)mBossResult.mBaseCoins;
      coinBonus = (int)mBossResult.mEquipmentCoins;
      experience = (int)mBossResult.mExp;
    }
  }

  private void Initialize() {
    // Hunt uses its own milestone title and shows no portraits. PVP and boss share the outcome
    // title and both portraits.
    TitleOutcome.gameObject.SetActive(mType != Type.HUNT);
    TitleHunt.gameObject.SetActive(mType == Type.HUNT);
    
    PortraitLeft.gameObject.SetActive(mType != Type.HUNT);
    PortraitRight.gameObject.SetActive(mType != Type.HUNT);

    PVPInfo.gameObject.SetActive(mType == Type.PVP);
    HuntInfo.gameObject.SetActive(mType == Type.HUNT);
    BossInfo.gameObject.SetActive(mType == Type.BOSS);

    // The short-circuit keeps mPVPResult from being read for HUNT and BOSS, where it can be null.
    ButtonResumeStreak.gameObject.SetActive(mType == Type.PVP && mPVPResult.mReserved == 0);

    // Each type's info section is filled while active and then hidden, so it stays out of view
    // until the reveal state brings it in.
    if (mType == Type.PVP) {
      TitleOutcome.SetWinLose(mPVPResult.mWin);
      PortraitLeft.SetLocalInfo(mPVPResult.mStreak);
      PortraitRight.SetOpponentInfo(mPVPResult.mWin > 0);
      PVPInfo.SetInfo(mPVPResult);
      LootInfo.SetPVPLoot(mPVPResult);      
      // For PVP this decides the final visibility: shown when the streak is negative, the only
      // streak OnButtonResumeStreak restores.
      ButtonResumeStreak.gameObject.SetActive(mPVPResult.mStreak < 0);
      PVPInfo.gameObject.SetActive(false);
    }
    else if (mType == Type.HUNT) {
      TitleHunt.SetMilestones(mHuntResult.mMilestones, mHuntResult.mMilestoneScores);
      HuntInfo.SetInfo(mHuntRecords);
      LootInfo.SetHuntLoot(mHuntResult);
      HuntInfo.gameObject.SetActive(false);
    }
    else if (mType == Type.BOSS)  {
      TitleOutcome.SetWinLose(mBossResult.mWin);
      PortraitLeft.SetLocalInfo(-1);
      PortraitRight.SetBossInfo(mBossResult.mLevel);
      BossInfo.SetInfo(mBossResult, mBossDamages);
      LootInfo.SetBossLoot(mBossResult);
      BossInfo.gameObject.SetActive(false);
    }
    // The loot panel starts hidden for every type.
    LootInfo.gameObject.SetActive(false);

    // The currency display is filled only when a local user instance exists; otherwise the labels
    // keep their scene values.
    if (SingletonMonoBehavior<LocalUser>.Instance != null) {
      if (mType == Type.PVP) {
        // PVP shows the coin balance, hunt shows hunt points, and boss shows the ticket count for
        // this boss level.
        StoreText.text = "商城";
        AmountIcon.spriteName = "UIPrice_Coin";
        Amount.text = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCoin.ToString();
        AmountBossIcon.gameObject.SetActive(false);
        AmountMask.gameObject.SetActive(false);
      }
      else if (mType == Type.HUNT) {
        StoreText.text = "兑换宠物";
        AmountIcon.spriteName = "UIPrice_HuntPoint";
        Amount.text = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mHuntPoint.ToString();
        AmountBossIcon.gameObject.SetActive(false);
        AmountMask.gameObject.SetActive(false);
      }
      else if (mType == Type.BOSS) {
        // TryGetValue leaves count at 0 when the user holds no tickets for this level, so the
        // label then shows 0.
        ushort count = 0;
        SingletonMonoBehavior<LocalUser>.Instance.GetBossTicket().TryGetValue(mBossResult.mLevel, out count);
        StoreText.text = "兑换时装";
        AmountIcon.spriteName = "UIPrice_BossTicket";
        Amount.text = count.ToString();
        AmountBossIcon.gameObject.SetActive(true);
        AmountMask.gameObject.SetActive(true);
        // The boss ticket icon's sprite name is built from the level's resource name.
        DataStructure.LevelsData levelData = LevelsDataManager.GetData(mBossResult.mLevel);
        GameUtility.SetIconSpriteName(AmountBossIcon, "Icon_Boss_" + levelData.mResourceName);        
      }
    }
  }

  /// <summary>
  /// The scroll fades in while shrinking from 5x to normal scale over 0.5 s. Each 0.7 s delay lets
  /// the previous tween finish, with a short pause before the next step.
  /// </summary>
  private IEnumerable StateUnroll() {

    Window.gameObject.SetActive(false);
    Buttons.gameObject.SetActive(false);

    ScrollRoot.alpha = 0.0f;
    ScrollRoot.transform.localScale = new Vector3(5.0f, 5.0f, 1.0f);
    ScrollLeft.transform.localPosition = new Vector3(-50.0f, 0.0f, 0.0f);
    ScrollRight.transform.localPosition = new Vector3(50.0f, 0.0f, 0.0f);
    TweenAlpha.Begin(ScrollRoot.gameObject, 0.5f, 1.0f);
    TweenScale.Begin(ScrollRoot.gameObject, 0.5f, Vector3.one);

    yield return UtilityStates.Delay(0.7f);

    Window.gameObject.SetActive(true);
    // The clip region starts 100 wide and widens to 1630 over 0.5 s. Meanwhile the two rods slide
    // from ±50 to ±850, so the content appears to unroll with the rods at its edges.
    Window.baseClipRegion = new Vector4(0.0f, 0.0f, 100.0f, 1050.0f);
    TweenPosition.Begin(ScrollLeft.gameObject, 0.5f, new Vector3(-850.0f, 0.0f, 0.0f));
    TweenPosition.Begin(ScrollRight.gameObject, 0.5f, new Vector3(850.0f, 0.0f, 0.0f));
    TweenClipping.Begin(Window.gameObject, 0.5f, new Vector4(0.0f, 0.0f, 1630.0f, 1050.0f));

    yield return UtilityStates.Delay(0.7f);    

    // The buttons appear only after the unroll, fading in over 0.3 s.
    Buttons.gameObject.SetActive(true);
    Buttons.alpha = 0.0f;
    TweenAlpha.Begin(Buttons.gameObject, 0.3f, 1.0f);
  }

  /// <summary>
  /// Runs the steps for the current type in sequence; each yield waits for the nested display state
  /// to finish.
  /// </summary>
  private IEnumerable StateRevealingPoints() {
    if (mType == Type.PVP) {
      yield return TitleOutcome.StateDisplay();
      LootInfo.DisplayTitle();

      // Two shooting stars fly from the outcome image to the first and second loot column titles.
      PlayTrack(TitleOutcome.Image.transform, LootInfo.ColumnTitle[0].transform);
      PlayTrack(TitleOutcome.Image.transform, LootInfo.ColumnTitle[1].transform);

      yield return PVPInfo.StateDisplay(this);
      yield return LootInfo.StateDisplay();
    }
    else if (mType == Type.HUNT) {
      // Hunt has no outcome title; HuntInfo pushes its running score into the hunt title through
      // SetHuntTitleScore.
      LootInfo.DisplayTitle();
      yield return HuntInfo.StateDisplay(this);
      yield return LootInfo.StateDisplay();
    }
    else if (mType == Type.BOSS) {      
      yield return TitleOutcome.StateDisplay();

      // The boss info, hidden by Initialize, fades in over 1 s, and the matching delay waits for
      // it before the loot appears.
      BossInfo.gameObject.SetActive(true);
      BossInfo.GetComponent<UIRect>().alpha = 0.0f;
      TweenAlpha.Begin(BossInfo.gameObject, 1.0f, 1.0f);
      yield return UtilityStates.Delay(1.0f);
      LootInfo.DisplayTitle();

      yield return LootInfo.StateDisplay();
    }
  }

  /// <summary>
  /// PVP continues only after a stamina check. Hunt and boss load their fight scenes directly.
  /// </summary>
  public void OnButtonContinue() {
    if (mType == Type.PVP) {
      SingletonMonoBehavior<LocalUser>.Instance.VerifyStamina(OnStaminaVerified);
    }
    else if (mType == Type.HUNT) {
      SingletonMonoBehavior<Flow>.Instance.LoadLevel("HuntFight");
    }
    else if (mType == Type.BOSS) {
      SingletonMonoBehavior<Flow>.Instance.LoadLevel("BossFight");
    }
  }

  /// <summary>
  /// With zero stamina a message box appears, and confirming it sends the player to Lobby instead
  /// of Room.
  /// </summary>
  private void OnStaminaVerified(ushort stamina) {
    if (stamina > 0) {
      SingletonMonoBehavior<Flow>.Instance.LoadLevel("Room");
    }
    else {
      MessageBox.ShowLayout1("体力不足。", OnConfirmedNotEnoughStamina);
    }
  }

  private void OnConfirmedNotEnoughStamina(object data) {
    MessageBox.Hide();
    SingletonMonoBehavior<Flow>.Instance.LoadLevel("Lobby");
  }

  /// <summary>
  /// Boss and hunt open the store overlay on the costume or pet category; PVP loads the Store scene
  /// instead.
  /// </summary>
  public void OnButtonStore() {
    if (mType == Type.BOSS) {
      Store.Show(Store.Category.Costume, 0);
    }
    else if (mType == Type.HUNT) {
      Store.Show(Store.Category.Pet, 0);
    }
    else {
      SingletonMonoBehavior<Flow>.Instance.LoadLevel("Store");
    }
  }

  public void OnButtonLobby() {
    SingletonMonoBehavior<Flow>.Instance.LoadLevel("Lobby");
  }

  /// <summary>
  /// The cost in ingots is twice the absolute streak, e.g. streak -3 costs 6. With too few ingots
  /// only a notice appears, and a non-negative streak does nothing.
  /// </summary>
  public void OnButtonResumeStreak() {
    int streak = mPVPResult.mStreak;
    if (streak < 0) {
      if (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mIngot < (uint)(Mathf.Abs(streak) * 2)) {
        MessageBox.ShowLayout1("元宝不足。");
      }
      else {
        MessageBox.ShowLayout2("消耗 " + (Mathf.Abs(streak) * 2) + " 元宝来恢复连胜纪录？", OnConfirmResumeStreak, null);
      }
    }
  }

  private void OnConfirmResumeStreak(object data) {
    MessageBox.Hide();
    // The button is hidden before sending so it cannot be confirmed twice. It stays hidden even
    // when no Forward proxy exists and nothing is sent.
    ButtonResumeStreak.gameObject.SetActive(false);
    ServerProxyManager mgr = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
    if (mgr != null) {
      // The packet carries only the message id; UpdateHeader runs after the body is pushed.
      NetPacket packet = new NetPacket();
      packet.Push((ushort)UserMessage.ResumeStreak);
      packet.UpdateHeader();
      mgr.Send(packet);
    }
  }

	/// <summary>
	/// Creates the particle effect on first use and reuses that single instance afterwards. Each
	/// call moves its first child to the target's world position and restarts every particle system
	/// under the "PS" child.
	/// </summary>
	public void PlayStarEffect(Transform target) {
    if (mParticleEffect == null) {
      mParticleEffect = Instantiate(ParticleEffectTemplate) as GameObject;
    }
    mParticleEffect.SetActive(true);
    mParticleEffect.transform.GetChild(0).localPosition = target.position;
    foreach (ParticleSystem ps in mParticleEffect.transform.Find("PS").GetComponentsInChildren<ParticleSystem>()) {
      ps.Play();
    }
	}

  /// <summary>
  /// Coins fly to the second loot column title, and hunt points (LootHuntPoint) fly to the first.
  /// </summary>
  public void LootCoin(Transform from) {
    PlayTrack(from, LootInfo.ColumnTitle[1].transform);
  }

  /// <summary>
  /// Each call spawns a new ShootingStar under Window. Both endpoints are converted from world
  /// space to Window-local coordinates, so the star travels in the window's space wherever the
  /// source and target are parented.
  /// </summary>
  private void PlayTrack(Transform from, Transform to) {
    ShootingStar star = (Instantiate(TrackTemplate) as GameObject).GetComponent<ShootingStar>();
    GameUtility.SetParent(star.transform, Window.transform);
    star.transform.localPosition = Window.transform.InverseTransformPoint(from.position);
    Vector3 vEnd = Window.transform.InverseTransformPoint(to.position);
    star.Initialize(vEnd, 0.5f);
  }

  public void SetHuntTitleScore(int score) {
    TitleHunt.SetScore(score, this);
  }

  public void LootHuntPoint(Transform from) {
    PlayTrack(from, LootInfo.ColumnTitle[0].transform);
  }
}
