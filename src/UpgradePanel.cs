/*
 * Builds the upgrade screen for character level, mastery and skill level, one tab each, from the
 * local account, inventory and static data tables, and sends the upgrade request for the shown
 * tab. A level changes only when the server's reply arrives: the handler stores it and may push an
 * animation state onto mStateMachine, which Update advances each frame and which plays the rows'
 * leveling before rebuilding the tab. Row and icon widgets are pooled across rebuilds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.IO;

public class UpgradePanel : MonoBehaviour 
{
	public AvatarPanel	AvatarPanel;
	
	public GameObject	AttributeTemplate;
	public GameObject	UnlockableTemplate;
	public GameObject	ParticleEffectTemplate;
	
	public UILabel		Name;
	public UILabel		MaxLevel;
	public UIScrollView	Scroll;
	public UISprite		AttributeBackground;
	public UIWidget		UnlockableBackground;
	public float		AttributeBorder;
	public float		AttributeHeight;
	public float		UnlockableWidth;

	public UIToggle		ToggleCharacter;
	public TweenScale	TweenIconCharacter;
	public TweenScale	TweenIconWeapon;
	public TweenScale	TweenIconSkill;
	
	public UILabel		Price;
	public UISprite		Currency;
	public UILabel		UpgradeTitle;
	public UIButtonRumble ButtonUpgrade;
	
	public UILabel		Unlockables;
	
	/// <summary>
	/// Rows of mAttributes in use for the current tab; entries past this index are hidden spares,
	/// and mNumUnlockables does the same for mUnlockables.
	/// </summary>
	private int				mNumAttributes;
	private int				mNumUnlockables;
	/// <summary>
	/// Pools only grow: clearing hides widgets, and AddAttribute and GrabUnlockable reactivate them
	/// in order.
	/// </summary>
	private List<AttributeDisplay>	mAttributes = new List<AttributeDisplay>();
	private List<UnlockableDisplay> mUnlockables = new List<UnlockableDisplay>();
	
	protected void Start()
	{
		// Level-up replies arrive on the forward proxy; if none exists at Start, no handlers are
		// subscribed and replies never reach this panel.
		ServerProxyManager forwardProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if(forwardProxyManager != null)
		{
			forwardProxyManager.Subscribe(UserMessage.CharacterLevelup, OnMsgCharacterLevelUp);
			forwardProxyManager.Subscribe(UserMessage.MasteryLevelUp, OnMsgMasteryLevelUp);
			forwardProxyManager.Subscribe(UserMessage.SkillLevelUp, OnMsgSkillLevelUp);
		}
	}
	
	/// <summary>
	/// Holds the level-up animation states; Hide and every tab toggle clear it, abandoning any
	/// animation in progress.
	/// </summary>
	StateMachine	mStateMachine = new StateMachine();
	
	protected void Update()
	{
		// Unity skips Update on inactive objects, so pushed states only advance while the panel is
		// shown.
		mStateMachine.Update();
	}
	
	/// <summary>
	/// Runs after a confirmed character level-up: lock the button, play the effect, animate the
	/// current rows, then rebuild for the new level. Rebuilding last lets the old rows animate
	/// first, and re-enables the button unless maxed.
	/// </summary>
	IEnumerable StateCharacterLevelUp()
	{
		ButtonUpgrade.isEnabled = false;
		
		PlayLevelUpEffect();
		
		yield return StateLeveling();
		
		RefreshCharacter();
		
		yield return StateMachine.InnerState.OnExit;
	}
	
	/// <summary>
	/// Mastery version, without the particle effect.
	/// </summary>
	IEnumerable StateMasteryLevelUp()
	{
		ButtonUpgrade.isEnabled = false;
		
		yield return StateLeveling();
		
		RefreshWeapon();
		
		yield return StateMachine.InnerState.OnExit;
	}
	
	IEnumerable StateSkillLevelUp()
	{
		ButtonUpgrade.isEnabled = false;
		
		yield return StateLeveling();
		
		RefreshSkill();
		
		yield return StateMachine.InnerState.OnExit;
	}
	
	/// <summary>
	/// Starts each active row's leveling 0.1 seconds apart, so with four rows the last starts 0.3
	/// seconds after the first, then holds until each row has been seen not playing, in row order.
	/// </summary>
	IEnumerable StateLeveling()
	{
		// Play attribute leveling animation sequentially
		for(int i=0; i<mNumAttributes; ++i)
		{
			// Only the first mNumAttributes rows, including the level row, are triggered; hidden
			// spares never are.
			mAttributes[i].TriggerLeveling();
			
			yield return UtilityStates.Delay(0.1f);
		}
		
		// Wait until all attribute leveling animation is done
		for(int i=0; i<mNumAttributes; ++i)
		{
			while(mAttributes[i].Playing())
				yield return StateMachine.InnerState.OnEnter;
		}
	}
	
	public void Show()
	{
		// Opens on the character tab and rebuilds it directly each time the panel is shown.
		gameObject.SetActive(true);
		
		ToggleCharacter.value = true;
		
		RefreshCharacter();
	}
	
	public void Hide()
	{
		// AvatarPanel is reset only when the panel was visible.
		mStateMachine.Clear();
		
		if(gameObject.activeSelf)
			AvatarPanel.Reset();
		
		gameObject.SetActive(false);
	}
	
	public void OnToggleCharacter()
	{
		// Toggle handlers run on both select and deselect, read the firing toggle from
		// UIToggle.current, and drop pending animations before rebuilding.
		mStateMachine.Clear();
		if(UIToggle.current.value)
		{
			TweenIconCharacter.PlayForward();
				
			RefreshCharacter();
		}
		else
			TweenIconCharacter.PlayReverse();
	}
	
	public void OnToggleWeapon()
	{
		mStateMachine.Clear();
		if(UIToggle.current.value)
		{
			TweenIconWeapon.PlayForward();
			
			RefreshWeapon();
		}
		else
			TweenIconWeapon.PlayReverse();
	}
	
	public void OnToggleSkill()
	{
		mStateMachine.Clear();
		if(UIToggle.current.value)
		{
			TweenIconSkill.PlayForward();
			
			RefreshSkill();
		}
		else
			TweenIconSkill.PlayReverse();
	}
	
	private void RefreshCharacter()
	{
		AvatarPanel.Reset();
		AvatarPanel.HighlightCharacter();
		
		// The account's character kind keys both the static data lookup and the inventory search.
		DataStructure.CharacterData	cData = CharacterDataManager.GetData( SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacter );
		
		Character	character = (Character)SingletonMonoBehavior<LocalUser>.Instance.GetInventory().GetItem(Item.ItemType.IT_CHARACTER, SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacter);
		
		Name.text = "英雄等级";
		MaxLevel.text = "最大强化等级: " + (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel * Defines.CharacterLevelPerLevel) + "(军衔等级 x " + Defines.CharacterLevelPerLevel + ")";
		
		ushort currentLevel = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacterLevel;
		// This global maximum decides whether a next value and price are shown; the rank-based cap
		// in MaxLevel is only enforced on click.
		bool maxedOut = currentLevel >= Defines.MaxCharacterLevel;
		ushort maxLevel = cData.mMaxLevel;
		
		ClearAttributes();
		
		// The first row is always the level; -1 as target marks a row with no next value.
		if(maxedOut == false)
			AddAttribute("LV:", currentLevel, currentLevel+1);
		else
			AddAttribute("LV:", currentLevel, -1);
		
		for(int i=0; i<Defines.MaxAttributeCount; ++i)
		{
			if(cData.mAttributes[i].mKind != 0)
			{
				DataStructure.AttributeData	attrData = AttributeDataManager.GetData(cData.mAttributes[i].mKind);
				if(attrData.mLevelupHide == true)
					continue;
				
				// Value = base + growth × min(mMaxLevel-1, level-1); the next value uses level in
				// place of level-1. Base 100, growth 5, mMaxLevel 10, level 3 give 110 and 115; at
				// level 10 both are 145, so the row is dropped.
				int	currentAttribute = (int)((ulong)cData.mAttributes[i].mBase + (ulong)(cData.mAttributes[i].mGrowth * System.Math.Min((int)(cData.mMaxLevel-1), (int)(currentLevel-1))));
				int	nextAttribute = (int)((ulong)cData.mAttributes[i].mBase + (ulong)(cData.mAttributes[i].mGrowth * System.Math.Min((int)(cData.mMaxLevel-1), (int)currentLevel)));
				
				if(cData.mAttributes[i].mKind == (int)Defines.AttributeType.AT_HP)
				{
					currentAttribute += (int)cData.mBaseLife;
					nextAttribute += (int)cData.mBaseLife;
				}
				
				// Only growing attributes get a row, so from level mMaxLevel on no attribute rows
				// appear.
				if(nextAttribute > currentAttribute)
				{
					if(maxedOut == false)
						AddAttribute(attrData.mLevelupDesc, currentAttribute, nextAttribute);
					else
						AddAttribute(attrData.mLevelupDesc, currentAttribute, -1);
				}
			}
		}
		
		// Sized from mNumAttributes, so it must follow the last AddAttribute.
		RefreshAttributeBackground();
		
		// Unlockables
		
		Unlockables.gameObject.SetActive(true);
		Unlockables.text = "升级解锁：";
		
		ClearUnlockables();
		
		List<DataStructure.CharacterAvatarData>	avatars = CharacterDataManager.GetAvatarDataOfKind(character.GetKind());
		
		// With three avatars and the level past the first one's mMaxLevel, the icons shown end in
		// _2 and _3.
		int	index = 1;
		foreach(DataStructure.CharacterAvatarData avatar in avatars)
		{
			// ignore avatars whose max level is already passed; the icon suffix still counts them
			if(currentLevel > avatar.mMaxLevel)
			{
				++index;
				continue;
			}
			
			// The icon suffix is the avatar's place in the list, starting at 1.
			string icon = "Icon_Char_" + cData.mResourceName + "_" + index;
			
			UnlockableDisplay	unlocakble = GrabUnlockable();
			// Locked while the character level is below the avatar's mMinLevel.
			unlocakble.InitializeCharacter(icon, avatar.mMinLevel, (currentLevel < avatar.mMinLevel));
			
			++index;
		}
		
		// Refresh button & price
		
		DataStructure.LevelUpData	levelUpData = CharacterLevelUpDataManager.GetData((ushort)(currentLevel + cData.mInitialLevel));
		if(levelUpData != null)
			RefreshButtonPurchase(maxedOut, (uint)levelUpData.mCoin);
		else
			RefreshButtonPurchase(true, 0);
		
		// Refresh button functions
		ButtonUpgrade.onClick.Clear();
		// Clearing first leaves one handler; otherwise each refresh would stack another and one
		// click would send several requests.
		ButtonUpgrade.onClick.Add(new EventDelegate(OnButtonUpgradeCharacter));
		
		// Scroll to origin
		
		Scroll.ResetPosition();
	}
	
	public void RefreshWeapon()
	{
		AvatarPanel.Reset();
		AvatarPanel.HighlightWeapon();
		
		// 장비 이름 및 최대 강화 레벨
		
		Name.text = "射术";
		MaxLevel.text = "最大强化等级: " + (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel * Defines.MasteryPerLevel) + "(军衔等级 x " + Defines.MasteryPerLevel + ")";
		
		ushort currentLevel = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mMastery;
		bool maxedOut = currentLevel >= Defines.MaxMasteryLevel;
		
		ClearAttributes();
		
		if(maxedOut == false)
			AddAttribute("LV:", currentLevel, currentLevel+1);
		else
			AddAttribute("LV:", currentLevel, -1);
		
		RefreshAttributeBackground();
		
		// 해금되는 장비
		
		Unlockables.gameObject.SetActive(true);
		Unlockables.text = "升级解锁：";
		
		ClearUnlockables();
		
		foreach( DataStructure.WeaponData weapon in WeaponDataManager.GetDataList().Values )
		{
			// ignore weapons that aren't obtained automatically
			if(weapon.mAutoObtain == false)
				continue;
			
			// At mastery 5, a weapon requiring 6 gives stage 0, requiring 5 gives 1, requiring 3
			// gives 3; requiring 2 gives 4 and requiring 7 gives -1, both skipped.
			int	stage = currentLevel - weapon.mRequestLevel + 1;
			
			// ignore weapons that'll never be available within current mastery
			if(stage < 0 || stage > 3)
				continue;
			
			string icon = "Icon_Weapon_" + weapon.mResourceName + "_" + weapon.mKind;
			
			UnlockableDisplay	unlocakble = GrabUnlockable();
			unlocakble.InitializeWeapon(icon, weapon.mKind, (short)stage);
		}
		
		// 가격갱신
		
		DataStructure.LevelUpData	levelUpData = WeaponLevelUpDataManager.GetData(currentLevel);
		if(levelUpData != null)
			RefreshButtonPurchase(maxedOut, (uint)levelUpData.mCoin);
		else
			RefreshButtonPurchase(true, 0);
		
		// 버튼 기능 갱신
		
		ButtonUpgrade.onClick.Clear();
		ButtonUpgrade.onClick.Add(new EventDelegate(OnButtonUpgradeWeapon));
		
		// 스크롤을 원위치로
		Scroll.ResetPosition();
	}
	
	public void RefreshSkill()
	{
		AvatarPanel.Reset();
		AvatarPanel.HighlightWeapon();
		
		// 장비 이름 및 최대 강화 레벨
		
		Name.text = "技能";
		MaxLevel.text = "最大强化等级: " + (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel * Defines.SkillLevelPerLevel) + "(军衔等级 x " + Defines.SkillLevelPerLevel + ")";
		
		ushort currentLevel = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mSkillLevel;
		bool maxedOut = currentLevel >= Defines.MaxSkillLevel;
		
		ClearAttributes();
		
		if(maxedOut == false)
			AddAttribute("LV:", currentLevel, currentLevel+1);
		else
			AddAttribute("LV:", currentLevel, -1);
		
		RefreshAttributeBackground();
		
		// 해금되는 스킬
		
		Unlockables.gameObject.SetActive(true);
		Unlockables.text = "升级解锁：";
		
		ClearUnlockables();
		
		foreach( DataStructure.SkillData skill in SkillDataManager.GetDataList().Values )
		{
			// Lists only skills requiring exactly the next level; at level 4 those needing 5, and
			// none when nothing matches.
			if(skill.mRequestLevel != (currentLevel+1))
				continue;
			
			string icon = "Icon_" + skill.mResourceName;
			
			UnlockableDisplay	unlocakble = GrabUnlockable();
			unlocakble.InitializeSkill(icon);
		}
		
		// 가격갱신
		
		DataStructure.LevelUpData	levelUpData = SkillLevelUpDataManager.GetData(currentLevel);
		if(levelUpData != null)
			RefreshButtonPurchase(maxedOut, (uint)levelUpData.mCoin);
		else
			RefreshButtonPurchase(true, 0);
		
		// 버튼 기능 갱신
		
		ButtonUpgrade.onClick.Clear();
		ButtonUpgrade.onClick.Add(new EventDelegate(OnButtonUpgradeSkill));
		
		// 스크롤을 원위치로
		Scroll.ResetPosition();
	}
	
	//---------------------------------------------------------------------------------------------
	// Refreshing buttons
	//---------------------------------------------------------------------------------------------
	
	bool	mTooFewCoins;
	
	/// <summary>
	/// Affordability never disables the button; mTooFewCoins is read on click to offer the coin
	/// store instead.
	/// </summary>
	private void RefreshButtonPurchase(bool maxedOut, uint price)
	{
		if(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCoin < price)
			mTooFewCoins = true;
		else
			mTooFewCoins = false;
		
		// The non-maxed branch re-enables the button, undoing the lock set by the level-up states.
		if(maxedOut == true)
		{
			ButtonUpgrade.isEnabled = false;
			
			ButtonUpgrade.GetComponent<UISprite>().color = Color.gray;
			Currency.gameObject.SetActive(false);
			Price.gameObject.SetActive(false);
			UpgradeTitle.text = "已达到最高等级";
		}
		else
		{
			ButtonUpgrade.isEnabled = true;
			
			ButtonUpgrade.GetComponent<UISprite>().color = Color.white;
			Currency.gameObject.SetActive(true);
			Price.gameObject.SetActive(true);
			Price.text = price.ToString();
			UpgradeTitle.text = "升级";
		}
	}
	
	//---------------------------------------------------------------------------------------------
	// UI Messages
	//---------------------------------------------------------------------------------------------
	
	private void OnButtonUpgradeCharacter()
	{
		// Checks run in order: rank cap, coins, then the request. With rank 3 and
		// CharacterLevelPerLevel 10, level 30 is refused.
		if(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacterLevel >= (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel * Defines.CharacterLevelPerLevel))
		{
			MessageBox.ShowLayout1("超出等级限制，需要更高的军衔等级。");
		}
		else if(mTooFewCoins)
		{
			MessageBox.ShowLayout2("铜钱不足。是否进入购买界面？", OnConfirmExchangeCoin, null);
		}
		else
		{
			ServerProxyManager forwardProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
			if(forwardProxyManager != null)
			{
				// Body is the message ID then the client's current level; UpdateHeader is called
				// once the body is complete.
				NetPacket	packet = new NetPacket();
				
				packet.Push( (ushort)UserMessage.CharacterLevelup );
				packet.Push( (ushort)SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacterLevel );
				packet.UpdateHeader();
				
				// The stored level is not changed here, only when the reply is read in
				// OnMsgCharacterLevelUp.
				forwardProxyManager.Send(packet);
			}
		}
	}
	
	private void OnButtonUpgradeWeapon()
	{
		// Mastery uses the same check order against rank times MasteryPerLevel.
		if(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mMastery >= (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel * Defines.MasteryPerLevel))
		{
			MessageBox.ShowLayout1("超出等级限制，需要更高的军衔等级。");
		}
		else if(mTooFewCoins)
		{
			MessageBox.ShowLayout2("铜钱不足。是否进入购买界面？", OnConfirmExchangeCoin, null);
		}
		else
		{
			ServerProxyManager forwardProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
			// Mastery and skill requests are sent only while the proxy reports a connection.
			if(forwardProxyManager != null && forwardProxyManager.Connected)
			{
				NetPacket	packet = new NetPacket();
				
				packet.Push( (ushort)UserMessage.MasteryLevelUp );
				packet.Push( (ushort)SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mMastery );
				packet.UpdateHeader();
				
				forwardProxyManager.Send(packet);
			}
		}
	}
	
	private void OnButtonUpgradeSkill()
	{
		if(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mSkillLevel >= (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel * Defines.SkillLevelPerLevel))
		{
			MessageBox.ShowLayout1("超出等级限制，需要更高的军衔等级。");
		}
		else if(mTooFewCoins)
		{
			MessageBox.ShowLayout2("铜钱不足。是否进入购买界面？", OnConfirmExchangeCoin, null);
		}
		else
		{
			ServerProxyManager forwardProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
			if(forwardProxyManager != null && forwardProxyManager.Connected)
			{
				NetPacket	packet = new NetPacket();
				
				packet.Push( (ushort)UserMessage.SkillLevelUp );
				packet.Push( (ushort)SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mSkillLevel );
				packet.UpdateHeader();
				
				forwardProxyManager.Send(packet);
			}
		}
	}
	
	/// <summary>
	/// Closes the prompt, then opens the coin category of the store.
	/// </summary>
	private void OnConfirmExchangeCoin(object data)
	{
		MessageBox.Hide();
		
		Store.Show(Store.Category.Coin, 0);
	}
	
	//---------------------------------------------------------------------------------------------
	// Network message
	//---------------------------------------------------------------------------------------------
	
	private void OnMsgCharacterLevelUp(BinaryReader br)
	{
		// Stored before the animation is pushed, so the rebuild at its end reads the new level.
		ushort	level = br.ReadUInt16();
		
		SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacterLevel = level;
		
		// Another tab shown by now refreshes the hero tab only when it is chosen again.
		if(ToggleCharacter.value)
			mStateMachine.PushState(StateCharacterLevelUp());
	}
	
	private void OnMsgMasteryLevelUp(BinaryReader br)
	{
		ushort	level = br.ReadUInt16();
		
		SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mMastery = level;
		
		// Pushed whatever tab is selected.
		mStateMachine.PushState(StateMasteryLevelUp());
	}
	
	private void OnMsgSkillLevelUp(BinaryReader br)
	{
		ushort	level = br.ReadUInt16();
		
		SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mSkillLevel = level;
		
		mStateMachine.PushState(StateSkillLevelUp());
	}
	
	//---------------------------------------------------------------------------------------------
	// Attribute management
	//---------------------------------------------------------------------------------------------
	
	private void ClearAttributes()
	{
		// Resetting the count makes AddAttribute refill the pool from index 0.
		mNumAttributes = 0;
		
		foreach(AttributeDisplay attribute in mAttributes)
			attribute.gameObject.SetActive(false);
	}
	
	private void AddAttribute(string name, int from, int to)
	{
		AttributeDisplay	attributeDisplay = null;
		
		// Reuses the next hidden row if the pool has one, else instantiates one under the
		// background and pools it.
		if(mNumAttributes < mAttributes.Count)
		{
			attributeDisplay = mAttributes[mNumAttributes];
			attributeDisplay.gameObject.SetActive(true);
		}
		else
		{
			attributeDisplay = (GameObject.Instantiate(AttributeTemplate) as GameObject).GetComponent<AttributeDisplay>();
			GameUtility.SetParent(attributeDisplay.transform, AttributeBackground.transform);
			mAttributes.Add(attributeDisplay);
		}
		
		Vector3	position = Vector3.zero;
		// Rows run downward: with AttributeHeight 40 and AttributeBorder 10, rows sit at -30, -70,
		// -110.
		position.y = -(mNumAttributes*AttributeHeight) - AttributeBorder - AttributeHeight*0.5f;
		attributeDisplay.transform.localPosition = position;
		
		attributeDisplay.Initialize(name, from, to);
		++mNumAttributes;
	}
	
	private void RefreshAttributeBackground()
	{
		// All rows plus a border top and bottom: three rows of 40 with border 10 give 140.
		AttributeBackground.height = (int)(mNumAttributes*AttributeHeight + AttributeBorder*2f);
	}
	
	private void ClearUnlockables()
	{
		mNumUnlockables = 0;
		
		foreach(UnlockableDisplay unlockable in mUnlockables)
			unlockable.gameObject.SetActive(false);
	}
	
	private UnlockableDisplay GrabUnlockable()
	{
		UnlockableDisplay	unlockableDisplay = null;
		
		if(mNumUnlockables < mUnlockables.Count)
		{
			unlockableDisplay = mUnlockables[mNumUnlockables];
			unlockableDisplay.gameObject.SetActive(true);
		}
		else
		{
			unlockableDisplay = (GameObject.Instantiate(UnlockableTemplate) as GameObject).GetComponent<UnlockableDisplay>();
			GameUtility.SetParent(unlockableDisplay.transform, UnlockableBackground.transform);
			mUnlockables.Add(unlockableDisplay);
			
			// Attached only on creation, so reused icons never collect duplicate handlers.
			unlockableDisplay.GetComponent<UIButtonRumble>().onClick.Add(new EventDelegate(OnUnlockableClicked));
		}
		
		Vector3	position = Vector3.zero;
		// With UnlockableWidth 100, icons are centred at 50, 150, 250.
		position.x = mNumUnlockables*UnlockableWidth + UnlockableWidth*0.5f;
		unlockableDisplay.transform.localPosition = position;
		
		++mNumUnlockables;
		
		return unlockableDisplay;
	}
	
	private void OnUnlockableClicked()
	{
		// All icons share this handler; UIButtonRumble.current tells which was clicked.
		UnlockableDisplay	unlockable = UIButtonRumble.current.GetComponent<UnlockableDisplay>();
		if(unlockable != null)
		{
			// Weapon icons preview the weapon, character icons the locked state and level; other
			// icons do nothing.
			if(unlockable.IsWeapon())
				AvatarPanel.SetWeapon(unlockable.GetWeapon());
			else if(unlockable.IsCharacter())
			{
				AvatarPanel.SetLocked(unlockable.GetLocked());
				AvatarPanel.SetCharacterLevel((ushort)unlockable.GetLevel());
			}
		}
	}
	
	/// <summary>
	/// Created on first use, then reactivated for later level-ups.
	/// </summary>
	GameObject	mParticleEffect;
	private void PlayLevelUpEffect()
	{
		if(mParticleEffect == null)
			mParticleEffect = GameObject.Instantiate(ParticleEffectTemplate) as GameObject;
		
		mParticleEffect.SetActive(true);
		
		// Plays each particle system under the child named PS.
		Transform	particleSystem = mParticleEffect.transform.Find("PS");
		
		foreach (ParticleSystem system in particleSystem.GetComponentsInChildren<ParticleSystem>())
       		 system.Play();
	}
}
