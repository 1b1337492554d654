/*
 * Runs one match screen on the client. It builds the HUD and the local player, subscribes to
 * messages from the forward server connection, and turns each message into changes to enemies,
 * allies, drops, effects and the HUD. Initialize hands this object to the loader. GameLoaded plays
 * the enemy entrance and then sends LoadGame, and the server's LoadGame message starts the clock
 * and moves mState to GS_PROCESS, the only state in which Update reads camera input. Timed
 * sequences such as the entrance, death, win and results are pushed as iterator states onto one
 * StateMachine that is ticked every frame. The result screen needs both the end animation and the
 * GameReport message, whichever comes last.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Game : SingletonMonoBehavior<Game>
{
	// Enumerate
	public enum GameType : int
	{
		/// <summary>
		/// Initialize sets the type by casting LocalUser.GameRoom.GetGameType(), so these numeric
		/// values have to match what that call returns.
		/// </summary>
		GT_Normal				= 0,
		GT_Hunt					= 1,
		GT_Boss					= 2,
	}
	
	public enum GameState : int
	{
		/// <summary>
		/// Starting state. Only OnMsgLoadGame or an outside SetState call moves the game out of it.
		/// </summary>
		GS_LOADING,
		GS_PROCESS,
		GS_CUTSCENE,	// 연출
		GS_ENDING,		// 서버의 GameEnd를 받을 때
		/// <summary>
		/// Once GS_REPORT is set, nothing in this class replaces it: OnMsgLoadGame and OnMsgGameEnd
		/// both check for it before writing mState.
		/// </summary>
		GS_REPORT,		// 서버의 GameReport를 받을 때
	}
	
	// Field
	private GameType				mType				= GameType.GT_Normal;
	/// <summary>
	/// Update reads input only while this is GS_PROCESS. The end sequences compare it with
	/// GS_REPORT to decide whether results can be shown yet.
	/// </summary>
	private GameState				mState				= GameState.GS_LOADING;
	
	// Flag
	private bool					mEndsPlayed			= false;
	
	private GamePlayer				mPlayer				= null;
	/// <summary>
	/// Enemies keyed by player or monster id. AddEnemy uses Dictionary.Add, which throws
	/// ArgumentException for an id that is already present.
	/// </summary>
	private Dictionary<short, GameEnemy>	mEnemies		= new Dictionary<short, GameEnemy>();
	private Dictionary<short, GameAlly>		mAllies			= new Dictionary<short, GameAlly>();
	/// <summary>
	/// Drops keyed by drop id. OnMsgDrop replaces a drop whose id repeats, and UpdateDrops destroys
	/// and removes any drop whose IsDead returns true.
	/// </summary>
	private Dictionary<short, GameDrop>		mDrops			= new Dictionary<short, GameDrop>();
	/// <summary>
	/// Used as a set, with key and value both the victim id. It records everyone killed by a shot
	/// so that OnMsgDied returns early for them. Nothing in this class clears it.
	/// </summary>
	private Dictionary<short, short>		mShootKilleds	= new Dictionary<short, short>();
	
	/// <summary>
	/// PrepareGame receives this Game in Initialize.
	/// </summary>
	private GameLoader				mLoader				=  new GameLoader();
	
	// Control
	private StateMachine			mStateMachine		= new StateMachine();
	
	// Layer
	private GameObject				mLoading;				// 로딩 레이어
	// Component
	[SerializeField]
	private GameCamera				mCamera				= null;
	[SerializeField]
	private GameAimBar				mAimBar				= null;
	[SerializeField]
	private GameChargeBar			mChargeBar			= null;
	[SerializeField]
	private GameCombatItemBar		mCombatItemBar		= null;
	[SerializeField]
	private GameWeaponBar			mWeaponBar			= null;
	[SerializeField]
	private GameEffect				mEffects			= null;
	[SerializeField]
	private GameDialogue			mDialogue			= null;
	[SerializeField]
	private GameSign				mSign				= null;
	[SerializeField]
	private GameClock				mClock				= null;
	[SerializeField]
	private FloatText				mFloatText			= null;
	[SerializeField]
	private HealthBar				mHealthBar			= null;
	[SerializeField]
	private GameHuntBar				mHuntBar			= null;
	[SerializeField]
	private UISprite				mBuff				= null;
	/// <summary>
	/// Set by SetScene. GameStart loops music on it and the end sequences stop that music, so
	/// SetScene must run before those sequences.
	/// </summary>
	private Transform				mScene				= null;
	// Struct
	private DataStructure.SceneData	mSceneData			= null;
	
	/// <summary>
	/// Last aim percent passed to Aiming. It is compared with 1.0 to find the first frame at full
	/// charge, and OnChargeRelease reads it to pick the hunt splash arrow.
	/// </summary>
	private float					mAiming				= 0.0f;
	
	// Mono
	private void Start()
	{
		// Runs first so the HUD, player and subscriptions exist before the camera is set up.
		Initialize();
		
		// The match opens zoomed to 0.4. OnMsgLoadGame later eases the size back to 1.0 over 0.3.
		mCamera.SetCameraSize(0.4f);
		mCamera.SetOffset(new Vector2(0.0f, -42.0f), true);
	}
	
	private void Update()
	{
		// The state machine ticks in every game state so pushed sequences keep running during
		// cutscenes and endings. UpdateDrops also runs in every state.
		mStateMachine.Update();

		if(mState == GameState.GS_PROCESS)
			UpdateInput();
		
		UpdateDrops();
	}
	
	// Initialize
	private void Initialize()
	{
		mType = (GameType)LocalUser.GameRoom.GetGameType();
		// 로딩 레이어
		mLoading				= (GameObject)Instantiate(Resources.Load("Objects/UI/Loading")) as GameObject;
		GameUtility.SetParent(mLoading.transform, transform);
		// Slides the loading layer toward x = 950 over one second.
		TweenPosition.Begin(mLoading, 1.0f, new Vector3(950, 0, 0));
		mLoader.PrepareGame(this);
		
		// A change in the charge bar's value can start aiming (OnChargeValueChange). Releasing the
		// bar fires the shot (OnChargeRelease).
		mChargeBar.IntializeEvent(	new EventDelegate(OnChargeRelease),
									new EventDelegate(OnChargeValueChange));
		mCombatItemBar.InitializeEvent(new EventDelegate(OnCombatItemClick));

		mHealthBar.gameObject.SetActive(false);
		mHuntBar.gameObject.SetActive(false);
		
		// Normal and boss matches use the account's equipped arrow and combat item. Hunt matches
		// use the fixed hunt arrow and hunt item instead.
		if(mType != GameType.GT_Hunt)
		{
			mChargeBar.SetSkillArrow(LocalUser.Instance.GetAccount().mPlayerInfo.mArrow);
			mWeaponBar.SetSkillArrow(LocalUser.Instance.GetAccount().mPlayerInfo.mArrow);
			mCombatItemBar.SetSkillItem(LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem);
		}
		else
		{
			mChargeBar.SetHuntArrow();
			mWeaponBar.SetHuntArrow();
			mCombatItemBar.SetHuntItem();
		}
		
		// The player is added as a component on this object. Message handlers call mPlayer without
		// a null check, so it must exist before InitializeMessage runs.
		mPlayer = gameObject.AddComponent<GamePlayer>();
		mPlayer.Initialize();
		
		mHealthBar.SetName(LocalUser.Instance.GetAccount().mPlayerInfo.mName);
		
		// Subscribing comes last, so every handler finds the HUD and the player already set up.
		InitializeMessage();
	}
	
	private void InitializeMessage()
	{
		// With no forward proxy, no handler is registered and none of the server-driven steps
		// below ever run.
		ServerProxyManager serverProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		
		if(serverProxyManager != null)
		{
			serverProxyManager.Subscribe(UserMessage.LoadGame, OnMsgLoadGame);
			serverProxyManager.Subscribe(UserMessage.Aim, OnMsgAim);
			serverProxyManager.Subscribe(UserMessage.Shoot, OnMsgShoot);
			serverProxyManager.Subscribe(UserMessage.UseItem, OnMsgUseItem);
			serverProxyManager.Subscribe(UserMessage.Drop, OnMsgDrop);
			serverProxyManager.Subscribe(UserMessage.Pick, OnMsgPick);
			serverProxyManager.Subscribe(UserMessage.Spell, OnMsgSpell);
			serverProxyManager.Subscribe(UserMessage.Slice, OnMsgSlice);
			serverProxyManager.Subscribe(UserMessage.Wipe, OnMsgWipe);
			serverProxyManager.Subscribe(UserMessage.Spawn, OnMsgSpawn);
			serverProxyManager.Subscribe(UserMessage.Despawn, OnMsgDespawn);
			serverProxyManager.Subscribe(UserMessage.Dot, OnMsgDot);
			serverProxyManager.Subscribe(UserMessage.Died, OnMsgDied);
			serverProxyManager.Subscribe(UserMessage.GameEnd, OnMsgGameEnd);
			serverProxyManager.Subscribe(UserMessage.GameReport, OnMsgGameReport);
		}
	}
	
	public GamePlayer GamePlayer
	{
		get { return mPlayer; }
	}
	
	public GameCamera Camera
	{
		get { return mCamera; }
	}

	// 플로트텍스트 사용
	public FloatText FloatText
	{
		get { return mFloatText; }
	}
	
	public HealthBar HealthBar
	{
		get { return mHealthBar; }
	}

	// 이펙트 사용
	public GameEffect Effect
	{
		get { return mEffects; }
	}
	
	public GameDialogue Dialogue
	{
		get { return mDialogue; }
	}

	/// <summary>
	/// Removes the same fifteen subscriptions that InitializeMessage added. Unsubscribe takes only
	/// the message id.
	/// </summary>
	private void OnDestroy()
	{
		ServerProxyManager serverProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		
		if(serverProxyManager != null)
		{
			serverProxyManager.Unsubscribe(UserMessage.LoadGame);
			serverProxyManager.Unsubscribe(UserMessage.Aim);
			serverProxyManager.Unsubscribe(UserMessage.Shoot);
			serverProxyManager.Unsubscribe(UserMessage.UseItem);
			serverProxyManager.Unsubscribe(UserMessage.Drop);
			serverProxyManager.Unsubscribe(UserMessage.Pick);
			serverProxyManager.Unsubscribe(UserMessage.Spell);
			serverProxyManager.Unsubscribe(UserMessage.Slice);
			serverProxyManager.Unsubscribe(UserMessage.Wipe);
			serverProxyManager.Unsubscribe(UserMessage.Spawn);
			serverProxyManager.Unsubscribe(UserMessage.Despawn);
			serverProxyManager.Unsubscribe(UserMessage.Dot);
			serverProxyManager.Unsubscribe(UserMessage.Died);
			serverProxyManager.Unsubscribe(UserMessage.GameEnd);
			serverProxyManager.Unsubscribe(UserMessage.GameReport);
		}
	}
	
	/// <summary>
	/// The scene goes under the child named "CameraWorld", and the child "Background" gets the
	/// scene's background colour. Transform.Find returns null if either child name is missing.
	/// </summary>
	public void SetScene(GameObject scene, DataStructure.SceneData data)
	{
		mScene		= scene.transform;
		mSceneData	= data;
		
		GameUtility.SetParent(scene.transform, transform.Find("CameraWorld"));
		
		transform.Find("Background").GetComponent<UISprite>().color = data.mBackground;
	}
	
	public void SetWeaponObject(GameObject weaponGO)
	{
		mWeaponBar.AttachWeaponObject(weaponGO);
	}
	
	public GameEnemy AddEnemy(short id)
	{
		// Creates an empty object that carries GameEnemy, named after the id (id 3 gives
		// "Enemy3"), and parents it under the camera so it moves with the view.
		GameEnemy enemy = new GameObject("Enemy" + id, typeof(GameEnemy)).GetComponent<GameEnemy>();
		
		GameUtility.SetParent(enemy.transform, mCamera.transform);
		enemy.Initialize(id);
		mEnemies.Add(id, enemy);
		
		return enemy;
	}
	
	public void RemoveEnemy(short id)
	{
		// Only drops the map entry. The enemy's GameObject is left in place.
		mEnemies.Remove(id);
	}
	
	public GameAlly AddAlly(short id)
	{
		GameAlly ally = new GameObject("Ally" + id, typeof(GameAlly)).GetComponent<GameAlly>();
		
		GameUtility.SetParent(ally.transform, mCamera.transform);
		ally.Initialize(id);
		mAllies.Add(id, ally);
		
		return ally;
	}
	
	public void GameLoaded()
	{
		// Hides the loading layer, then runs the entrance sequence. That sequence ends by telling
		// the server the client is ready.
		mLoading.SetActive(false);
		mStateMachine.PushState(EnemiesEnter());
	}
	
	private IEnumerable EnemiesEnter()
	{
		// Every enemy starts entering at once. After the 1.5 second pause, each enemy's OnEnter
		// result is yielded in turn, in dictionary order.
		foreach(KeyValuePair<short, GameEnemy> enemyPair in mEnemies)
			enemyPair.Value.Enter();
		
		GameUtility.PlaySound(Resources.Load("Sounds/wav/horse_enter") as AudioClip, false, mEffects.gameObject);
		
		yield return UtilityStates.Delay(1.5f);
		
		foreach(KeyValuePair<short, GameEnemy> enemyPair in mEnemies)
			yield return enemyPair.Value.OnEnter();
		
		// The packet carries only the message id. The server's LoadGame message is handled by
		// OnMsgLoadGame.
		NetPacket pack = new NetPacket();
		
		pack.Push((ushort)UserMessage.LoadGame);
		// The header is written after all pushes, so it reflects the finished packet.
		pack.UpdateHeader();
		
		ServerProxyManager forwardServer = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		
		if(forwardServer != null)
			forwardServer.Send(pack);
	}
	
	// Set
	public void SetState(GameState state)
	{
		mState = state;
	}
	
	// Get
	public Dictionary<short, GameEnemy> GetEnemies()
	{
		// Returns the live dictionary, so any change a caller makes changes this game's enemy set.
		return mEnemies;
	}
	
	public GameEnemy GetEnemy(short playerID)
	{
		GameEnemy enemy = null;
		
		// TryGetValue leaves enemy null for an unknown id, so callers must check for null.
		mEnemies.TryGetValue( playerID, out enemy);
		
		return enemy;
	}
	
	public GameAlly GetAlly(short playerID)
	{
		GameAlly ally = null;
		
		mAllies.TryGetValue(playerID, out ally);
		
		return ally;
	}
	
	/// <summary>
	/// percent runs from 0 to 1 and zooms the camera to 1 − percent × 0.5. For example, 0 gives
	/// size 1.0, 0.6 gives 0.7 and 1.0 gives 0.5.
	/// </summary>
	public void Aiming(float percent, bool wave)
	{
		mAimBar.Aiming(percent);
		mWeaponBar.Aiming(percent);
		mCamera.SetCameraSize(1.0f - percent * 0.5f);
		
		// Above 90% charge, each enemy whose colliders overlap the aim gets one dodge check per
		// call. The list removes duplicates, because one enemy can own several colliders.
		if(percent > 0.9f)
		{
			Collider[] colliders = mCamera.GetOverlapColliders(0.0f);
			List<EnemyObject> EnemyObjects = new List<EnemyObject>();
			
			foreach(Collider collider in colliders)
			{
				// The EnemyObject sits on the collider's grandparent.
				EnemyObject	enemyObject = collider.transform.parent.parent.GetComponent<EnemyObject>();
				
				if(EnemyObjects.Contains(enemyObject))
					continue;
				EnemyObjects.Add(enemyObject);
				EnemyShift	shift = enemyObject.GetComponentInChildren<EnemyShift>();
				
				if(shift == null)
					continue;
				
				if(shift.CheckDodge() == true)
					shift.Dodge();
			}
		}
		// Fires only on the step up to exactly 1.0. mAiming is updated afterwards, so the
		// full-charge sound, and in hunt mode the hunt arrow activation, happen once per charge.
		if(mAiming != 1.0f && percent == 1.0f)
		{
			NGUITools.PlaySound( Resources.Load("Sounds/wav/aim_full") as AudioClip );
			if(mType == GameType.GT_Hunt)
			{
				mChargeBar.HuntArrowActive();
				mWeaponBar.HuntArrowActive();
			}
		}
		mAiming = percent;
		// Only turns the camera wave on. OnChargeRelease turns it off.
		if(wave == true)
			mCamera.SetWave(true);
	}
	
	/// <summary>
	/// Cancels an aim without shooting: it restores the idle state, the zoom and the bars, the same
	/// way a release does. It does nothing unless the player is aiming.
	/// </summary>
	public void InterruptAim()
	{
		if(mPlayer.GetState() == GamePlayer.PlayerState.PS_AIM)
		{
			mPlayer.SetState(GamePlayer.PlayerState.PS_IDLE);
			mAimBar.Release();
			mCamera.SetCameraSize(1.0f, 0.1f);
			mWeaponBar.Reload();
			mChargeBar.SetActive(true);
		}
	}
	
	public void Reload()
	{
		mWeaponBar.Reload();
		mChargeBar.SetActive( true );
		
		NGUITools.PlaySound( Resources.Load("Sounds/wav/reload") as AudioClip );
	}
	
	/// <summary>
	/// UIProgressBar.current is the NGUI bar raising this event. Aiming starts only from idle and
	/// once the bar passes 20%. Arrow id 0 is used when the bar reports no special arrow.
	/// </summary>
	public void OnChargeValueChange()
	{
		if(mPlayer.GetState() == GamePlayer.PlayerState.PS_IDLE && UIProgressBar.current.value > 0.2f)
		{
			ushort	arrowID = mChargeBar.IsUseArrow() ? LocalUser.Instance.GetAccount().mPlayerInfo.mArrow : (ushort)0;
			
			mPlayer.Aim(arrowID);
			mWeaponBar.SetArrow(arrowID);
			
			NGUITools.PlaySound( Resources.Load("Sounds/wav/aiming") as AudioClip );
		}
	}
	
	/// <summary>
	/// A release while aiming fires the shot. A release at any other time only resets the bar.
	/// </summary>
	public void OnChargeRelease()
	{
		if(mPlayer.GetState() == GamePlayer.PlayerState.PS_AIM)
		{
			bool		isUseArrow	= mChargeBar.IsUseArrow();
			
			mAimBar.Release();
			mWeaponBar.Release();
			mChargeBar.SetActive(false);
			mCamera.SetCameraSize(1.0f, 0.1f);
			mCamera.SetWave(false);
			
			NGUITools.PlaySound( Resources.Load("Sounds/wav/arrow_out") as AudioClip );
			
			ushort	arrowID	= 0;
			
			if(mChargeBar.IsUseArrow())
				arrowID = LocalUser.Instance.GetAccount().mPlayerInfo.mArrow;
			// In hunt mode, a shot at full charge becomes the splash arrow whatever the bar
			// selected. The splash arrow alone gets distanceAccProp 160, and every other arrow
			// gets 0.
			if(mType == GameType.GT_Hunt && mAiming == 1f)
				arrowID = (ushort)Defines.HuntSkill.HS_SPLASH_ARROW;
			
			float distanceAccProp = arrowID == (ushort)Defines.HuntSkill.HS_SPLASH_ARROW ? 160.0f : 0.0f;
			
			mPlayer.Shoot(arrowID, distanceAccProp);
		}
		else
		{
			mChargeBar.ResetValue();
		}
	}
	
	/// <summary>
	/// The sound and the bar's used state happen at once on click. The item's actual effect waits
	/// for OnMsgUseItem.
	/// </summary>
	public void OnCombatItemClick()
	{
		NGUITools.PlaySound( Resources.Load("Sounds/wav/item_use") as AudioClip );
		
		if(mType != GameType.GT_Hunt)
			mPlayer.RequestUseItem(LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem);
		else
			mPlayer.RequestUseItem((ushort)Defines.HuntSkill.HS_ARROW_SHOWER);
		
		mCombatItemBar.UseItem();
	}
	
	/// <summary>
	/// Wire order: float timer, ushort player count, then for each player int16 id, uint32 max
	/// life, uint32 dodge, uint32 wave, float aim and float reload. Every field must be read in
	/// this order even when it is not used.
	/// </summary>
	private void OnMsgLoadGame(System.IO.BinaryReader br)
	{
		// 클럭. 이 때 게임을 시작한다.
		float timer		= br.ReadSingle();
		
		mClock.Kickoff( timer );
		
		if(mType == GameType.GT_Hunt)
		{
			// Hunt mode hides the health bar and arrow bar and then nulls both fields. Later code,
			// such as the health bar step in UpdateInput, checks for null and skips them.
			mClock.AppearAt				= -1;
			mHealthBar.gameObject.SetActive(false);
			if(mChargeBar.ArrowBar != null)
				mChargeBar.ArrowBar.gameObject.SetActive(false);
			mHealthBar					= null;
			mChargeBar.ArrowBar			= null;
			mHuntBar.gameObject.SetActive(true);
		}
		
		// The local player's wave value is later subtracted from every enemy's DodgeValue. For
		// example, dodge 30 with wave 10 leaves 20. Both are uint, so a wave larger than the dodge
		// wraps around instead of going below zero.
		uint	waveLife	= 0;
		ushort	playerLen	= br.ReadUInt16();
		
		for(int index = 0; index < playerLen; ++index)
		{
			short	playerID	= br.ReadInt16();
			uint	maxLife		= br.ReadUInt32();
			uint	dodgeValue	= br.ReadUInt32();
			uint	wave		= br.ReadUInt32();
			float	aim			= br.ReadSingle();
			float	reload		= br.ReadSingle();
			
			if(playerID == LocalUser.GameRoom.GetLocalPlayerID())
			{
				mPlayer.SetStats(maxLife, aim, reload);
				waveLife = wave;
			}
			else
			{
				GameEnemy			enemy		= GetEnemy(playerID);
				
				if(enemy != null)
				{
					enemy.SetMaxLife(maxLife);
					EnemyShift	shift = enemy.GetOnlyObject().GetComponentInChildren<EnemyShift>();
					
					if(shift != null)
						shift.DodgeValue = dodgeValue;
				}
				else
				{
					GameAlly			ally		= GetAlly(playerID);
	
					if(ally != null)
						ally.SetMaxLife(maxLife);
				}
			}
		}
		foreach(GameEnemy enemy in mEnemies.Values)
		{
			EnemyShift	shift = enemy.GetOnlyObject().GetComponentInChildren<EnemyShift>();
			
			if(shift != null)
				shift.DodgeValue -= waveLife;
		}
		
		// A GameReport that arrived first keeps GS_REPORT.
		if(mState != GameState.GS_REPORT)
			SetState(GameState.GS_PROCESS);
        mCamera.SetCameraSize(1.0f, 0.3f);
        mAimBar.SetActive(true);
		mChargeBar.SetActive(true);
		if(mCombatItemBar != null)
			mCombatItemBar.SetActive(true);
		mWeaponBar.SetActive(true);
		mPlayer.SetState(GamePlayer.PlayerState.PS_IDLE);
		
		foreach(KeyValuePair<short, GameEnemy> enemyPair in mEnemies)
			enemyPair.Value.SetState(GameEnemy.EnemyState.ES_RIDING);
		
		// Opening effects and music play through a pushed sequence after the HUD is activated.
		mStateMachine.PushState(GameStart());
	}
	
	private IEnumerable GameStart()
	{
		yield return UtilityStates.Delay(0.3f);
		mEffects.PlayStartEffect();
		GameUtility.PlaySound( Resources.Load("Sounds/wav/fight") as AudioClip, false, mEffects.gameObject);
		
		// The music path comes from the scene's resource name in lower case; "Forest" gives
		// "Sounds/mp3/m_forest". It loops on the scene object, which is where the end sequences
		// stop it.
		GameUtility.PlaySound( Resources.Load("Sounds/mp3/m_" + mSceneData.mResourceName.ToLower()) as AudioClip , true, mScene.gameObject);
		
		yield return UtilityStates.Delay(0.2f);
		GameUtility.PlaySound( Resources.Load("Sounds/wav/crowd_roar") as AudioClip, false, mEffects.gameObject);
	}
	
	private void OnMsgAim(System.IO.BinaryReader br)
	{
		short	playerID	= br.ReadInt16();
		ushort	arrowID	= br.ReadUInt16();
		
		// The server echoes the local player's own aim, and that echo is ignored here.
		if(playerID != LocalUser.GameRoom.GetLocalPlayerID())
		{
			GameEnemy			enemy		= GetEnemy(playerID);
			
			if(enemy != null)
			{
				enemy.Aim(arrowID);
			}
		}
	}
	
	/// <summary>
	/// Wire order: int16 shooter, ShootInfo, then HitInfo if it hit, then GameDamage and a ushort
	/// kill flag unless the hit is a mirror. After that come a ushort splash count with its
	/// entries, a ushort score in hunt mode, and finally an int16 slot and float percent when the
	/// local player fired a nonzero arrow.
	/// </summary>
	private void OnMsgShoot(System.IO.BinaryReader br)
	{
		DataStructure.ShootInfo				shoot		= new DataStructure.ShootInfo();
		DataStructure.HitInfo				hit			= null;
		DataStructure.GameDamage			damage		= null;
		bool								isKill 		= false;
		List<DataStructure.GameSplashDamage>	splashes		= null;
		ushort								scores		= 0;
		short	playerID	= br.ReadInt16();
		shoot.Read(br);
		
		if(playerID == LocalUser.GameRoom.GetLocalPlayerID())
		{
			foreach(KeyValuePair<short, GameEnemy> enemyItem in mEnemies)
				enemyItem.Value.ClearCombo();
		}
		
		if(shoot.mIsHit == true)
		{
			hit = new DataStructure.HitInfo();
			hit.Read(br);
			if(hit.mIsHitMirror == false)
			{
				damage = new DataStructure.GameDamage();
				damage.Read(br);
				
				isKill = br.ReadUInt16() > 0;
			}
		}
		
		ushort	splashLen	= br.ReadUInt16();
		
		if(splashLen > 0)
		{
			splashes = new List<DataStructure.GameSplashDamage>();
			
			for(int index = 0; index < splashLen; ++index)
			{
				DataStructure.GameSplashDamage splash = new DataStructure.GameSplashDamage();
				splash.mPlayerID	= br.ReadInt16();
				splash.mDamage.Read(br);
				splash.mIsKill		= br.ReadUInt16() > 0;
				splashes.Add(splash);
				
				if(splash.mIsKill == true)
				{
					// Victims are recorded here so the later Died message for them skips the death
					// handling that the shot already started.
					mShootKilleds[splash.mPlayerID] = splash.mPlayerID;
				}
			}
		}
		
		if(mType == GameType.GT_Hunt)
		{
			scores		= br.ReadUInt16();
			ScoreRating.Scoring(scores, transform);
		}
		
		if(shoot.mIsHit == true)
		{
			if( isKill )
			{
				mShootKilleds[hit.mHitID] = hit.mHitID;
			}
			
			// player
			if(mEnemies.ContainsKey(hit.mHitID) )
			{
				// The arrow flies out toward an enemy target. For a mirror hit, it is given the
				// local player's hit collider as its target.
				GameArrowFly		arrowFly		= mEffects.PlayArrowOut(shoot, hit, damage, isKill, null);
				
				if(hit.mIsHitMirror == true)
				{
					arrowFly.SetHitCollider( GamePlayer.GetHitCollider() );
				}
			}
			else if(hit.mHitID == LocalUser.GameRoom.GetLocalPlayerID())
			{
				// The local player was hit, so the shooter is looked up with the indexer, which
				// requires it to be in mEnemies. A killing shot skips the arrow-in effect and
				// starts LocalDied directly.
				mEnemies[playerID].Shoot();
				
				if(isKill == false)
					mEffects.PlayArrowIn(mEnemies[playerID].GetOnlyObject(), shoot, hit, damage, isKill);
				else
					LocalDied();
			}
		}
		else
		{
			// On a miss, the local player's enemy combos clear and the arrow flies out. A known
			// enemy shooter plays the incoming arrow, and any other shooter gets an outgoing
			// arrow.
			if(playerID == LocalUser.GameRoom.GetLocalPlayerID())
			{
				foreach(KeyValuePair<short, GameEnemy> enemyItem in mEnemies)
					enemyItem.Value.ClearCombo();
				
				mEffects.PlayArrowOut(shoot, null, null, false, null);
			}
			else if(mEnemies.ContainsKey(playerID))
			{
				mEnemies[playerID].Shoot();
				mEffects.PlayArrowIn(mEnemies[playerID].GetOnlyObject(), shoot, null, null, false);
			}
			else
				mEffects.PlayArrowOut(shoot, null, null, false, null);
		}
		
		// Splash effects play for any shooter that is not an enemy.
		if(splashes != null && !mEnemies.ContainsKey(playerID) )
			mEffects.PlayArrowOut(shoot, hit, damage, isKill, splashes);
		
		// These trailing fields are only present for the local player's shots with a special
		// arrow.
		if(playerID == LocalUser.GameRoom.GetLocalPlayerID() && shoot.mArrow != 0)
		{
			short arrowSlot = br.ReadInt16();
			float useAtPercent			= br.ReadSingle();
			
			mChargeBar.SetArrowUsed(arrowSlot, useAtPercent);
		}
	}
	
	/// <summary>
	/// Only the local player's message carries the slot and use percent. Enemy item use goes to
	/// that enemy.
	/// </summary>
	private void OnMsgUseItem(System.IO.BinaryReader br)
	{
		short playerID = br.ReadInt16();
		ushort itemID = br.ReadUInt16();
		
		if(playerID == LocalUser.GameRoom.GetLocalPlayerID())
		{
			short slot = br.ReadInt16();
			float useAtPercent = br.ReadSingle();
			
			if( mCombatItemBar != null )
			{
				mCombatItemBar.SetItemUsed(slot, useAtPercent);
			}
			mPlayer.UseItem(itemID);
			
			foreach(KeyValuePair<short, GameEnemy> enemyItem in mEnemies)
				enemyItem.Value.EffectByUseItem(itemID);
		}
		else
		{
			GameEnemy	enemy = GetEnemy(playerID);
			
			if(enemy != null)
				enemy.UseItem(itemID);
		}
	}
	
	private void OnMsgDrop(System.IO.BinaryReader br)
	{
		short playerID = br.ReadInt16();
		ushort dropKind = br.ReadUInt16();
		ushort dropLen = br.ReadUInt16();
		uint magnet = br.ReadUInt32();
		
		// Each drop id gets a fresh Drop prefab. An existing drop with the same id is destroyed
		// and replaced, not duplicated.
		for(int cntGot = 0; cntGot < dropLen; ++cntGot)
		{
			short dropID = br.ReadInt16();
			
			GameObject dropGO = Instantiate(Resources.Load("Objects/Game/Environment/Drop")) as GameObject;
			GameUtility.SetParent(dropGO.transform, transform);
			
			GameDrop newDrop = dropGO.AddComponent<GameDrop>();
			newDrop.Initialize(dropID, dropKind);
			
			if(mDrops.ContainsKey(dropID))
			{
				Destroy( mDrops[dropID].gameObject );
				mDrops.Remove(dropID);
			}
			
			mDrops.Add(dropID, newDrop);
		}
	}
	
	private void	OnMsgPick(System.IO.BinaryReader br)
	{
		short playerID = br.ReadInt16();
		short dropID = br.ReadInt16();
		ushort dropKind = br.ReadUInt16();
		uint magnet = br.ReadUInt32();
		
		// Only the local player's picks are shown. A health drop passes its magnet value to
		// PickHealth.
		if(playerID == LocalUser.GameRoom.GetLocalPlayerID())
		{
			if(mDrops.ContainsKey(dropID))
				mDrops[dropID].Kill();
			
			if(dropKind == (ushort)Defines.GameDrop.GD_HEALTH)
			{
				mPlayer.PickHealth(magnet);
			}
		}
	}
	
	private void OnMsgSpell(System.IO.BinaryReader br)
	{
		short playerID = br.ReadInt16();
		ushort spellID = br.ReadUInt16();
		
		// The rest of the message is left in br for the enemy's Spell to read.
		if(mEnemies.ContainsKey(playerID))
			mEnemies[playerID].Spell(spellID, br);
	}
	
	private void OnMsgSlice(System.IO.BinaryReader br)
	{
		short playerID = br.ReadInt16();
	}
	
	private void OnMsgWipe(System.IO.BinaryReader br)
	{
		short playerID = br.ReadInt16();
	}
	
	/// <summary>
	/// Registers the monster with the room, creates its enemy through AddEnemy (so the id must be
	/// new), sets life and riding state, then lets the spawner place it.
	/// </summary>
	private void OnMsgSpawn(System.IO.BinaryReader br)
	{
		short monsterID = br.ReadInt16();
		ushort kind = br.ReadUInt16();
		uint maxLife = br.ReadUInt32();
		
		// spawn
		LocalUser.GameRoom.AddMonster(monsterID, kind);
		GameEnemy enemy = AddEnemy(monsterID);
		EnemyObject monster = enemy.GetOnlyObject();
		
		enemy.SetMaxLife(maxLife);
		enemy.SetState(GameEnemy.EnemyState.ES_RIDING);
		
		GameSpawner.GetInstance().Spawn(monster, kind);
	}
	
	private void OnMsgDespawn(System.IO.BinaryReader br)
	{
		ushort monsterLen = br.ReadUInt16();
		
		for(int cntMonster = 0; cntMonster < monsterLen; ++cntMonster)
		{
			short monsterID = br.ReadInt16();
			
			GameSpawner.GetInstance().Despawn(monsterID);
		}
	}
	
	private void OnMsgDot(System.IO.BinaryReader br)
	{
		short spellerID = br.ReadInt16();
		short targetID = br.ReadInt16();
		ushort dotValue = br.ReadUInt16();
		
		// Damage over time shows on the local player or on a known enemy. Other targets are
		// ignored.
		if(targetID == LocalUser.GameRoom.GetLocalPlayerID())
		{
			mPlayer.ShowDamage(dotValue);
		}
		else
		{
			GameEnemy enemy = GetEnemy(targetID);
			
			if(enemy != null)
				enemy.ShowDamage(dotValue);
		}
	}
	
	/// <summary>
	/// Wire order: int16 id, ushort died flag, then uint32 coin and int16 score when the flag is
	/// nonzero. These are running totals. The difference from the hunt bar is what flies over, so
	/// bar coin 120 and message coin 150 make 30 coins fly.
	/// </summary>
	private void OnMsgDied(System.IO.BinaryReader br)
	{
		short playerID = br.ReadInt16();
		ushort died = br.ReadUInt16();
		
		if(died != 0)
		{
			uint coin = br.ReadUInt32();
			short score = br.ReadInt16();
			uint accumuCoin = mHuntBar.GetCoin();
			short accumuScore = mHuntBar.GetScore();
			uint coinDiff = coin - accumuCoin;
			short scoreDiff = (short)(score - accumuScore);
			
			mHuntBar.SetCoin(coin);
			mHuntBar.SetScore(score);
			if(mEnemies.ContainsKey(playerID))
			{
				GameEnemy				hitEnemy	= mEnemies[playerID];
				Vector3	ScoreTo		= mHuntBar.GetScorePosition();
				// The fly-out starts at the camera's world-to-screen offset plus the enemy's local
				// position, or just the offset if the enemy has no object.
				Vector3	ScreenPoint	= mCamera.GetWorldToScreen() + (hitEnemy.GetOnlyObject() == null ? Vector3.zero : hitEnemy.GetOnlyObject().gameObject.transform.localPosition);
				DropFly.GetScore(scoreDiff, transform, ScreenPoint, ScoreTo, mHuntBar);
				ScoreText.GetScore(scoreDiff, transform, ScreenPoint);
				ScoreTo	= mHuntBar.GetCoinPosition();
				DropFly.GetCoin((int)coinDiff, transform, ScreenPoint, ScoreTo, mHuntBar);
			}
		}
		
		// A victim already handled by OnMsgShoot stops here, so its death plays once.
		if(mShootKilleds.ContainsKey(playerID))
			return;
		
		if(playerID == LocalUser.GameRoom.GetLocalPlayerID())
		{
			LocalDied();
		}
		else if(mEnemies.ContainsKey(playerID))
		{
			EnemyDie(playerID);
		}
	}
	
	/// <summary>
	/// Freezes every enemy and the player in their ending states, zooms in, and plays the defeat
	/// sequence.
	/// </summary>
	private void LocalDied()
	{
		foreach(KeyValuePair<short, GameEnemy> enemyPair in mEnemies)
			enemyPair.Value.SetState(GameEnemy.EnemyState.ES_ENDING);
		mPlayer.SetState(GamePlayer.PlayerState.PS_ENDING);
		
		mCamera.SetCameraSize(0.3f);
		mCamera.SetOffset(new Vector2(0, -42.0f), true);

		mStateMachine.PushState(StateLocalDied());
	}
	
	private IEnumerable StateLocalDied()
	{
		// The int overload of Random.Range excludes its maximum, so this picks one of five
		// consecutive text ids.
		ushort	textKind = (ushort)UnityEngine.Random.Range(50420, 50425);
		mDialogue.Show(TextDataManager.GetData(textKind), 0.0f);
		mChargeBar.SetActive(false);
		if(mCombatItemBar != null)
			mCombatItemBar.SetActive(false);
		mAimBar.SetActive(false);
		
		yield return UtilityStates.Delay(1.2f);
		mDialogue.Hide();
		
		mCamera.SetCameraSize(1.0f, 1.0f);
		mCamera.SetRadialValue( true );
		
		// OnLocalDiedHit is the public step that continues this defeat sequence.
		mEffects.PlayArrowInKill();
	}
	
	public void OnLocalDiedHit()
	{
		mPlayer.OnArrowDieHit();
		mStateMachine.PushState(LocalDiedHit());
	}
	
	private IEnumerable LocalDiedHit()
	{
		mCamera.SetRadialValue(false);
		
		// 남은 적들 포즈 정지.
		foreach(KeyValuePair<short, GameEnemy> enemyPair in mEnemies)
			enemyPair.Value.WinLeft();
		
		yield return UtilityStates.Delay(1.5f);
		GameUtility.StopSound(mScene.gameObject);
		NGUITools.PlaySound( Resources.Load("Sounds/wav/youlose") as AudioClip );
		mEffects.PlayLoseEffect();
		
		yield return UtilityStates.Delay(2.1f);
		
		// Results need both this animation and the report. If the report is already here, they
		// show now. Otherwise mEndsPlayed lets OnMsgGameReport show them when it arrives.
		if(mState == GameState.GS_REPORT)
			mStateMachine.PushState(PublishResult());
		else
			mEndsPlayed = true;
	}
	
	/// <summary>
	/// Counts the other enemies still alive. If any remain, or in hunt mode, the victim only
	/// disappears. The last death in other modes plays the win sequence instead. For example, with
	/// three enemies and one other still alive, remain is 1 and the victim disappears.
	/// </summary>
	public void EnemyDie(short enemyID)
	{
		int		remain = 0;
		// The indexer requires enemyID to be in mEnemies.
		GameEnemy targetEnemy = mEnemies[enemyID];
		
		foreach(GameEnemy enemy in mEnemies.Values)
		{
			if( enemy == targetEnemy )
				continue;
			
			if(enemy.GetLife() > 0)
				++remain;
		}
		
		targetEnemy.SetLife(0);
		
		if(remain > 0 || mType == GameType.GT_Hunt)
			targetEnemy.Disappear();
		else
			mStateMachine.PushState(LastEnemyDie(targetEnemy));
	}
	
	private IEnumerable LastEnemyDie(GameEnemy enemy)
	{
		enemy.SetState(GameEnemy.EnemyState.ES_ENDING);
		mPlayer.SetState(GamePlayer.PlayerState.PS_ENDING);
		
		mCamera.SetCameraSize(0.3f);
		mCamera.SetOffset(new Vector2(0, -42.0f), true);
		
		mEffects.PlayBloodEffect(0.6f);
		
		// The hit freezes for 1.2 seconds and then plays at 0.3 speed for 0.9 seconds. These waits
		// use RealDelay, not Delay, while the time scale is below 1.
		Time.timeScale = 0.0f;
		
		yield return UtilityStates.RealDelay(1.2f);
		
		Time.timeScale = 0.3f;
		enemy.FallCropper();
		
		yield return UtilityStates.RealDelay(0.9f);
		
		// Normal speed is restored before the win effects and the scaled 2.1 second wait.
		Time.timeScale = 1.0f;
		
		GameUtility.StopSound(mScene.gameObject);
		NGUITools.PlaySound( Resources.Load("Sounds/wav/youwin") as AudioClip );
		mScene.GetComponent<SceneVisual>().SetTimeScale(0);
		mEffects.PlayWinEffect();
		
		yield return UtilityStates.Delay(2.1f);
		
		if(mState == GameState.GS_REPORT)
			mStateMachine.PushState(PublishResult());
		else
			mEndsPlayed = true;
	}
	
	/// <summary>
	/// Hunt matches first play the hunt-over effect, and a level-up plays its effect to the end.
	/// Only after that does the Result level load.
	/// </summary>
	private IEnumerable				PublishResult()
	{
		bool	levelUped = false;
		int		coin;
		int		coinBonus;
		int		experience;
		
		Result.GetOutcome(out coin, out coinBonus, out experience, out levelUped);
		
		if(mType == GameType.GT_Hunt)
		{
			mEffects.PlayHuntOver();
			yield return UtilityStates.Delay(2.1f);
		}
		if(levelUped == true)
		{
			LevelUpEffect	lvlUp = LevelUpEffect.Show();
			
			yield return lvlUp.StatePlaying();
		}
		SingletonMonoBehavior<Flow>.Instance.LoadLevel("Result", null);
	}
	
	/// <summary>
	/// Hides the combat HUD. Hunt mode also clears all spawned monsters. GS_REPORT is kept if the
	/// report came first.
	/// </summary>
	private void OnMsgGameEnd(System.IO.BinaryReader br)
	{
		if(mCombatItemBar != null)
			mCombatItemBar.SetActive(false);
		mChargeBar.SetActive(false);
		mWeaponBar.SetActive(false);
		mClock.gameObject.SetActive(false);
		mHuntBar.gameObject.SetActive(false);
		
		if(mType == GameType.GT_Hunt)
			GameSpawner.GetInstance().DespawnAll();
		if(mState != GameState.GS_REPORT)
			mState = GameState.GS_ENDING;
	}
	
	/// <summary>
	/// Hunt matches publish at once. Other modes publish here only if the end animation has already
	/// set mEndsPlayed; otherwise the end sequence publishes when it finishes.
	/// </summary>
	private void OnMsgGameReport(System.IO.BinaryReader br)
	{
		Result.Read(br);
		mState = GameState.GS_REPORT;
		
		if(mEndsPlayed || mType == GameType.GT_Hunt)
			mStateMachine.PushState(PublishResult());
	}
	
	private void UpdateInput()
	{
		// On Windows, the axes move the camera by a relative amount each frame: up to 3000 units
		// per second horizontally, and 1000 times the camera size vertically. For example, a full
		// axis at about 60 fps moves x by about 50 per frame.
		if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
		{
			Vector2		offset;
			
			offset = new Vector2();
			offset.x = -Input.GetAxis("Horizontal") * 3000.0f;
			offset.y = -Input.GetAxis("Vertical") * 1000.0f * mCamera.GetCameraSize();
			offset *= Time.deltaTime;
			
			mCamera.Move(offset);
		}
		else
		{
			Vector2 offset = Vector2.zero;
			
			// On other platforms the tilt sets an absolute offset. Each axis is clamped to [-1, 1]
			// and scaled to half its span, which gives at most ±1686 horizontally and ±341
			// vertically.
			offset.x = Mathf.Clamp(-Input.acceleration.x / Defines.HorAccelerationRange, -1.0f, 1.0f) * 3372.0f * 0.5f;
			offset.y = Mathf.Clamp((Input.acceleration.y - Defines.VerAccelerationCenter) / Defines.VerAccelerationRange, -1.0f, 1.0f) * 682.0f * 0.5f;
			
			mCamera.SetOffset(offset, false);
		}

		bool hit		= mCamera.IsRaycastHit();
		
		mAimBar.SetOnTarget(hit);
		
		Vector2	offsetVelo		= mCamera.GetOffsetPercent();
		
		mWeaponBar.SetOffset(offsetVelo);
		
		// HealthBar
		if(mHealthBar != null )
			mHealthBar.transform.localPosition = new Vector3(-380.0f - offsetVelo.x * 137.0f * 0.5f, -414.0f, 0.0f);
	}
	
	// blast(magnet) & killed
	private void UpdateDrops()
	{
		// A bit mask that selects only the "Drop" layer for the raycasts below.
		int	layerMask = 1 << LayerMask.NameToLayer("Drop");
		
		// Each gesture not claimed by anything else is cast through the scene, and every drop it
		// crosses is hit.
		foreach(Gesture gesture in SingletonMonoBehavior<GestureManager>.Instance.GetUnassignedGestures())
		{
			Camera	mainCamera			= mCamera.GetCamera();
			Ray		ray					= mainCamera.ScreenPointToRay(gesture.Position);
			float	distance			= mainCamera.farClipPlane - mainCamera.nearClipPlane;
			RaycastHit[] raycastHits	= Physics.RaycastAll(ray, distance, layerMask);
			
			foreach(RaycastHit raycastHit in raycastHits)
			{
				// GameDrop sits on the parent of the collider that was hit.
				GameDrop drop					= raycastHit.collider.transform.parent.GetComponent<GameDrop>();
				
				if(drop != null)
					drop.Hit();
			}
		}
		
		// Dead ids are collected first and removed afterwards, because removing from a Dictionary
		// during foreach throws InvalidOperationException.
		List<short> deaths = new List<short>();
		
		foreach(KeyValuePair<short, GameDrop> dropPair in mDrops)
		{
			if(dropPair.Value.IsDead() == true)
				deaths.Add(dropPair.Key);
		}
		
		foreach(short dropID in deaths)
		{
			Destroy( mDrops[dropID].gameObject );
			mDrops.Remove(dropID);
		}
	}
}
