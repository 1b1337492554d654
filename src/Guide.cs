/*
 * Runs a scripted shooting tutorial. It loads a UI scene and the game assets, and once both report
 * ready it pushes coroutine lesson states onto a StateMachine. Those states show text boards,
 * animate a pointing hand and poll flags. Charge bar callbacks, board clicks and arrow hits set
 * the flags (mClick, mAimed, mAimFull, mArrowHit), and the waiting states reset them after use.
 * Update advances the state machine, then handles camera panning, on-target marking and the weapon
 * bar offset. The aim lesson branches on whether the shot was fully charged, and the last state
 * freezes and slows time before loading the lobby.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Guide : SingletonMonoBehavior<Guide> 
{
	/// <summary>
	/// Skill arrow id given to both bars and to Shoot when the charge bar reports arrow use; 0 is
	/// passed otherwise.
	/// </summary>
	public const UInt16 GUIDE_ARROW_SKILL = 200;
	private GuidePlayer mPlayer;
	private GuideEnemy mEnemy;

	private GameObject mLoading;
	/// <summary>
	/// Receives this Guide in PrepareGame and calls back into it once assets are ready.
	/// </summary>
	private GuideLoader mLoader = new GuideLoader();

	[SerializeField]private GameCamera mCamera;
	[SerializeField]private GameAimBar mAimBar;
	[SerializeField]private GameChargeBar mChargeBar;
	[SerializeField]private GameCombatItemBar mCombatItemBar;
	[SerializeField]private GameWeaponBar mWeaponBar;
	[SerializeField]private GameEffect mEffects;
	[SerializeField]private GameSign mSign;
	[SerializeField]private HealthBar mHealthBar;
	[SerializeField]private GameHuntBar mHuntBar;

	private Transform mGuideBoard;
	private UITexture mGuideBoardBG;
	private UITexture mGuidePortrait;
	private UILabel mGuideBoardText;
	private UISprite mGuideHand;
	private Transform mGuideMove;
	private UISprite mGuideMovePic;
	private UILabel mGUideMoveText;

	/// <summary>
	/// Set by GuideUILoaded; together with mGuideObjectLoaded it gates GuideLoaded, whichever
	/// signal arrives last.
	/// </summary>
	private bool mGuideUILoaded = false;
	private bool mGuideObjectLoaded = false;
	/// <summary>
	/// Set by a board click and consumed by WaittingInput, so one click advances only one text
	/// state.
	/// </summary>
	private bool mClick = false;
	/// <summary>
	/// While true, UpdateInput skips camera panning; only the move and combat lessons clear it.
	/// </summary>
	private bool mCameraLock = true;
	/// <summary>
	/// Set by OnChargeValueChange when an aim starts; TeachAim waits on it.
	/// </summary>
	private bool mAimed = false;
    /// <summary>
    /// Set by OnArrowOutHit; TeachAim and TeachUseSkill wait on it and clear it.
    /// </summary>
    private bool mArrowHit = false;
	/// <summary>
	/// Set by Aiming once the charge passes 0.99, cleared when a new aim starts, and read by
	/// TeachAim to pick the next lessons.
	/// </summary>
	private bool mAimFull = false;
	/// <summary>
	/// True only while TeachCombat runs; exposed through IsTechingCombat.
	/// </summary>
	private bool mTechingCombat = false;
	private Transform mScene;

	private StateMachine mStateMachine = new StateMachine();

	/// <summary>
	/// Called by the loader. The scene is parented under the CameraWorld child so it moves with the
	/// camera, and the Background sprite takes the scene colour.
	/// </summary>
	public void SetScene(GameObject scene, Color background)
	{
		mScene = scene.transform;
		GameUtility.SetParent( scene.transform, transform.Find("CameraWorld") );
		transform.Find("Background").GetComponent<UISprite>().color = background;
	}
	public void SetWeaponObject(GameObject weaponGO)
	{
		mWeaponBar.AttachWeaponObject(weaponGO);
	}
	/// <summary>
	/// The additively loaded Guideboard scene holds the GuideAdded object, which later calls
	/// GuideUILoaded.
	/// </summary>
	private void Start()
	{
		Application.LoadLevelAdditive("Guideboard");
		Initialize();
		// Size 1 is also the size Aiming sets at zero charge.
		mCamera.SetCameraSize(1f);
	}
	private void Update()
	{
		mStateMachine.Update ();

		UpdateInput();
	}

	public GameCamera Camera
	{
		get
		{
			return mCamera;
		}	
	}
	public GameEffect Effect
	{
		get
		{
			return mEffects;
		}
	}
	public bool IsTechingCombat()
	{
		return mTechingCombat;
	}
    private void UpdateInput()
    {
        if (!this.mCameraLock)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // Editor and Windows player pan with the horizontal axis. The sign is flipped, so
                // pressing left (axis -1) gives positive offset.x. Example: axis 1 at deltaTime
                // 0.02 gives -3000 × 0.02 = -60.
                Vector2 offset = new Vector2();

                // offset the camera position
                offset.x = -Input.GetAxis("Horizontal") * 3000f;

                // apply time scale to offset
                offset *= Time.deltaTime;

                // move camera
                mCamera.Move(offset);
            }
            else
            {
                Vector2 offset = Vector2.zero;
                // Tilt is scaled by HorAccelerationRange, clamped to ±1, then times 1686. Example:
                // a ratio of 0.5 gives an offset of 843.
                offset.x = Mathf.Clamp(-Input.acceleration.x / Defines.HorAccelerationRange, -1f, 1f) * 3372f * 0.5f;
                mCamera.SetOffset(offset, false);
            }
        }
		// raycast hit
		bool isHit = mCamera.IsRaycastHit ();
		// Runs every frame even while the camera is locked, so the aim bar always reflects the
		// raycast.
		this.mAimBar.SetOnTarget (isHit);

		// offset bar resize
		this.mWeaponBar.SetOffset(mCamera.GetOffsetPercent ());
    }
	public GuideEnemy GetEnemy()
	{
		return mEnemy;
	}
	/// <summary>
	/// The camera must be found before the enemy is created, because GuideEnemy.Initialize parents
	/// its object under this Guide's Camera.
	/// </summary>
	private void Initialize()
	{
		// load loading
		mLoading = GameObject.Instantiate (Resources.Load ("Objects/UI/Loading")) as GameObject;
		// The loading overlay stays up until GuideUILoaded hides it.
		GameUtility.SetParent (mLoading.transform, this.transform);

		// prepare game
		mLoader.PrepareGame (this);

		// get camera
		mCamera = transform.Find ("CameraWorld").GetComponent<GameCamera> ();

		// preparing player
		mPlayer = this.gameObject.AddComponent<GuidePlayer>( );

		// preparing enemy
		mEnemy = new GameObject ("Enemy",typeof(GuideEnemy)).GetComponent<GuideEnemy>();
		mEnemy.Initialize ( );

		// uis
		mChargeBar.IntializeEvent( new EventDelegate(OnChargeRelease),new EventDelegate(OnChargeValueChange) );
		mHealthBar.gameObject.SetActive( false );
		mHuntBar.gameObject.SetActive( false );
		// No skill arrow until TeachUseSkill sets GUIDE_ARROW_SKILL.
		mChargeBar.SetSkillArrow( 0 );
		mWeaponBar.SetSkillArrow( 0 );
	}
	
	/////////////////////////////////////////////////////////////////////////////
	/// UI EVENT
	/////////////////////////////////////////////////////////////////////////////
	public void GuideUILoaded()
	{
		// Called from GuideAdded. Board, hand and move-panel parts are cached by child path under
		// the sibling Guideboard object, and all start hidden.
		mLoading.SetActive( false );
		Transform guideUI = transform.parent.Find("Guideboard");
		mGuideBoard = guideUI.Find("Board");
		mGuideBoardBG = mGuideBoard.Find("Background").GetComponent<UITexture>();
		mGuidePortrait = mGuideBoard.Find("Portrait").GetComponent<UITexture>();
		mGuideBoardText = mGuideBoard.Find("Background/Text").GetComponent<UILabel>();
		mGuideHand = guideUI.Find("Hand").GetComponent<UISprite>();
		mGuideMove = guideUI.Find("Move");
		mGuideMovePic = mGuideMove.Find("Pic").GetComponent<UISprite>();
		mGUideMoveText = mGuideMove.Find("Text").GetComponent<UILabel>();
		mGuideBoard.gameObject.SetActive(false);
		mGuideHand.gameObject.SetActive(false);
		mGuideMove.gameObject.SetActive(false);
		mGuideBoard.GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(OnBoardClick));

		mGuideUILoaded = true;
		
		// Both loaded methods run this check, so the order in which they arrive does not matter.
		if( mGuideUILoaded && mGuideObjectLoaded )
			GuideLoaded();
	}
	public void GuideObjectLoaded()
	{
		mGuideObjectLoaded = true;
		
		if( mGuideUILoaded && mGuideObjectLoaded )
			GuideLoaded();
	}
	public void GuideLoaded()
	{
		// Music is attached to the scene object, which exists because GuideObjectLoaded follows
		// SetScene in the loader.
		GameUtility.PlaySound( Resources.Load("Sounds/mp3/m_iceland") as AudioClip, true,mScene.gameObject );
		// Opening sequence pushed in order: board entrance, five clicked text pages, enemy
		// entrance, two more pages, then the aim lesson. Each number is a TextDataManager text id.
		mStateMachine.PushState( BoardEnter() );
		mStateMachine.PushState( WaittingInput( (ushort)50400 ));
		mStateMachine.PushState( WaittingInput( (ushort)50401 ));
		mStateMachine.PushState( WaittingInput( (ushort)50402 ));
		mStateMachine.PushState( WaittingInput( (ushort)50403 ));
		mStateMachine.PushState( WaittingInput( (ushort)50404 ));
        mStateMachine.PushState( EnemyEnter());
		mStateMachine.PushState( WaittingInput( (ushort)50405 ));
		mStateMachine.PushState( WaittingInput( (ushort)50406 ));
		mStateMachine.PushState( TeachAim() );
	}

	/////////////////////////////////////////////////////////////////////////////
	/// STATES - TEACH AIMING --- TEACH LEVEL
	/////////////////////////////////////////////////////////////////////////////
	private IEnumerable BoardEnter()
	{
		// The board background slides from x 55 to -1024 and the portrait shrinks from 1.3 to 1
		// over 0.5 s; the state waits the same time.
		mGuideBoardText.text = string.Empty;
		mGuideBoardBG.transform.localPosition = new Vector3(55f,-576f,0f);
		TweenPosition.Begin( mGuideBoardBG.gameObject,0.5f,new Vector3(-1024f,-576f,0f));
		mGuidePortrait.transform.localScale = new Vector3(1.3f,1.3f,1f);
		TweenScale.Begin( mGuidePortrait.gameObject,0.5f,Vector3.one );
		
		yield return UtilityStates.Delay( 0.5f );
	}
	private IEnumerable WaittingInput( ushort text )
	{
		// Shows the board with its text faded from 0.5 to full alpha over 0.3 s, then waits each
		// frame for a click.
		mGuideBoard.gameObject.SetActive ( true );
		mGuideBoardText.text = TextDataManager.GetData ( text );
		mGuideBoardText.alpha = 0.5f;
		TweenAlpha.Begin( mGuideBoardText.gameObject,0.3f,1f );
		yield return StateMachine.InnerState.OnEnter;
		while( !this.mClick )
			yield return StateMachine.InnerState.OnUpdate;
		this.mClick = false;
		yield return StateMachine.InnerState.OnExit;
	}
	public void OnBoardClick()
	{
		this.mClick = true;
	}
    private IEnumerable EnemyEnter()
    {
		// The 1 s wait matches the 1 s entrance tween in GuideEnemy.Enter.
		mGuideBoard.gameObject.SetActive ( false );
        // send enemy
		mEnemy.Enter();
		NGUITools.PlaySound(Resources.Load("Sounds/wav/horse_enter") as AudioClip);
        yield return UtilityStates.Delay(1f);
    }
	private IEnumerable TeachAim()
	{
		// Refills the enemy and shows the aim, charge and weapon bars with the player idle, so
		// each retry starts the same.
		mEnemy.FullHealth ();
		mGuideBoard.gameObject.SetActive ( false );
		mGuideHand.gameObject.SetActive( true );
		this.mAimBar.SetActive ( true );
		this.mChargeBar.SetActive ( true );
		this.mWeaponBar.SetActive ( true );

		mPlayer.SetState( GuidePlayer.PlayerState.PS_IDLE);
        mGuideHand.transform.localPosition = new Vector3(0f, 0f, 0f);
        mGuideHand.transform.localScale = new Vector3(2f, 2f, 1f);
        // The hand travels from the centre to (830, 234) and from scale 2 to 1 over 1 s, matching
        // the delay that follows.
        TweenPosition.Begin( mGuideHand.gameObject, 1f, new Vector3(830f, 234f, 0f));
		TweenScale.Begin( mGuideHand.gameObject, 1f, Vector3.one);

		yield return UtilityStates.Delay (1f);

        mGuideHand.transform.localPosition = new Vector3(830f, 234f, 0f);
        mGuideHand.transform.localScale = Vector3.one;
        TweenScale.Begin(mGuideHand.gameObject, 0.4f, new Vector3(0.8f, 0.8f, 1f));
        // After the move, the hand pulses between scale 1 and 0.8.
        mGuideHand.GetComponent<TweenScale>().style = UITweener.Style.PingPong;

		yield return StateMachine.InnerState.OnEnter;

		while( !this.mAimed )
			yield return StateMachine.InnerState.OnUpdate;
		this.mAimed = false;

		// Once aiming starts, the hand loops from (830, 234) down to (838, -344) until the arrow
		// hits.
		TweenPosition.Begin( mGuideHand.gameObject, 0.6f, new Vector3(838f,-344f,0f) );
		mGuideHand.GetComponent<TweenPosition> ().style = UITweener.Style.Loop;

		while( !this.mArrowHit )
			yield return StateMachine.InnerState.OnUpdate;

		mGuideHand.GetComponent<TweenPosition> ().enabled = false;
		this.mAimBar.SetActive ( false );
		this.mArrowHit = false;

		// mAimFull still holds the state of the shot just fired. A partial charge shows a page and
		// repeats TeachAim; a full charge queues the skill, move and combat lessons and the
		// ending.
		if( !this.mAimFull )
		{
			mStateMachine.PushState( WaittingInput(50407));
			mStateMachine.PushState( TeachAim());
		}
		else
		{
			mStateMachine.PushState( WaittingInput(50408));
			mStateMachine.PushState( TeachUseSkill () );
			mStateMachine.PushState( WaittingInput(50409));
			mStateMachine.PushState( WaittingInput(50410));
			mStateMachine.PushState( WaittingInput(50411));
			mStateMachine.PushState( TeachMoveLeft () );
			mStateMachine.PushState( WaittingInput(50414));
			mStateMachine.PushState( TeachMoveRight () );
			mStateMachine.PushState( WaittingInput(50415));
			mStateMachine.PushState( WaittingInput(50416));
			mStateMachine.PushState( WaittingInput(50417));
			mStateMachine.PushState( TeachCombat ());
			mStateMachine.PushState( WaittingInput(50418));
			mStateMachine.PushState( WaittingInput(50419));
			mStateMachine.PushState( GuideOver());
		}
		// Cleared so the next aim starts without a full charge.
		this.mAimFull = false;
		yield return StateMachine.InnerState.OnExit;
	}

	/////////////////////////////////////////////////////////////////////////////
	/// STATES - AIM --- RELOAD --- SHOOT --- CHARGE RELEASE
	/////////////////////////////////////////////////////////////////////////////
	public void Aiming( float percent )
	{
		// The camera zooms as charge grows: 0 keeps size 1, 0.5 gives 0.75, 1 gives 0.5.
		this.mAimBar.Aiming ( percent );
		this.mWeaponBar.Aiming (percent);
		this.mCamera.SetCameraSize( 1f - percent * 0.5f );
		// The full-aim sound plays once per aim, because OnChargeValueChange clears mAimFull at
		// each new aim.
		if( !this.mAimFull && percent > .99f )
		{
			NGUITools.PlaySound(Resources.Load("Sounds/wav/aim_full") as AudioClip);
			this.mAimFull = true;
		}
	}
	public void Reload()
	{
		// Reload is ignored while the text board or the move panel is visible.
		if( !this.mGuideBoard.gameObject.activeSelf && !this.mGuideMove.gameObject.activeSelf )
		{
			this.mWeaponBar.Reload();
			this.mChargeBar.SetActive (true);
			NGUITools.PlaySound(Resources.Load("Sounds/wav/reload") as AudioClip);
		}
	}
	public void OnChargeValueChange()
	{
		// Starts an aim only from idle and only once the charge bar value is above 0.1.
		if( mPlayer.GetState() == GuidePlayer.PlayerState.PS_IDLE && UIProgressBar.current.value > 0.1f )
		{
			// The weapon bar gets the skill arrow id when the charge bar reports arrow use, 0
			// otherwise.
			UInt16 arrow = mChargeBar.IsUseArrow() ? GUIDE_ARROW_SKILL : (UInt16)0;
			mPlayer.Aim();
			mWeaponBar.SetArrow( arrow );
			NGUITools.PlaySound(Resources.Load("Sounds/wav/aiming") as AudioClip);
			this.mAimed = true;
			this.mAimFull = false;
		}
	}
	public void OnChargeRelease()
	{
		// A release shoots only from the aim state; any other release just resets the charge bar.
		if( mPlayer.GetState() == GuidePlayer.PlayerState.PS_AIM )
		{
			this.mAimBar.Release();
			this.mWeaponBar.Release();
			
			mChargeBar.SetActive(false);
			mWeaponBar.SetActive(false);
			mGuideHand.gameObject.SetActive (false);
			
			// camera zoom
			mCamera.SetCameraSize(1f,0.1f);
			mCamera.SetWave(false);
			NGUITools.PlaySound(Resources.Load("Sounds/wav/arrow_out") as AudioClip);
			// player
			UInt16 arrow = mChargeBar.IsUseArrow() ? GUIDE_ARROW_SKILL : (UInt16)0;
			// Passes whether the charge reached full, with the same arrow choice as when the aim
			// started.
			mPlayer.Shoot( mAimFull,arrow );
		}
		else
		{
			mChargeBar.ResetValue();
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////
	/// STATES - HIT ENEMY --- ENEMY INJURE
	/////////////////////////////////////////////////////////////////////////////
	public void OnArrowOutHit( DataStructure.ShootInfo shootInfo,DataStructure.HitInfo hitInfo,DataStructure.GameDamage damage )
	{
		mEnemy.ShowDamage(shootInfo, hitInfo, damage);
		// Polled by TeachAim and TeachUseSkill to end their waits.
		this.mArrowHit = true;
	}
	
	/////////////////////////////////////////////////////////////////////////////
	/// STATES - USE SKILL
	/////////////////////////////////////////////////////////////////////////////
	private IEnumerable TeachUseSkill()
	{
		// Like TeachAim, but gives both bars the skill arrow and shows the charge bar's arrow bar.
		mEnemy.FullHealth();
		mGuideBoard.gameObject.SetActive ( false );
		mGuideHand.gameObject.SetActive( true );
		this.mAimBar.SetActive ( true );
		this.mChargeBar.SetActive ( true );
		this.mChargeBar.SetSkillArrow( GUIDE_ARROW_SKILL );
		this.mChargeBar.ArrowBar.gameObject.SetActive ( true );
		this.mWeaponBar.SetSkillArrow( GUIDE_ARROW_SKILL );
		this.mWeaponBar.SetActive ( true );
		
		mPlayer.SetState( GuidePlayer.PlayerState.PS_IDLE);
		
		mGuideHand.transform.localPosition = new Vector3(622f, 193f, 0f);
		// Each hand step also ends if the arrow already hit, so an early shot skips the remaining
		// pointers.
		while( !this.mChargeBar.ArrowBarPressed() && !mArrowHit )
			yield return StateMachine.InnerState.OnUpdate;

		TweenPosition.Begin( mGuideHand.gameObject, 0.6f, new Vector3(838f,193f,0f) );
		mGuideHand.GetComponent<TweenPosition> ().style = UITweener.Style.Loop;

		while( !this.mChargeBar.ArrowBarArrived() && !mArrowHit )
			yield return StateMachine.InnerState.OnUpdate;
		
		mGuideHand.transform.localPosition = new Vector3(838f, 193f, 0f);
		TweenPosition.Begin( mGuideHand.gameObject, 0.6f, new Vector3(838f,-344f,0f) );
		mGuideHand.GetComponent<TweenPosition>().style = UITweener.Style.Loop;
		
		while( !this.mArrowHit )
			yield return StateMachine.InnerState.OnUpdate;
		
		mArrowHit = false;
		yield return StateMachine.InnerState.OnExit;
	}
	
	/////////////////////////////////////////////////////////////////////////////
	/// STATES - TEACH MOVE LEFT --- RIGHT + COMBAT
	/////////////////////////////////////////////////////////////////////////////
	private IEnumerable TeachMoveLeft()
	{
		// Unlocks panning and moves the enemy to x -1564 over 1 s. The sprite swaps left, right,
		// left 0.2 s apart before the prompt text fades in.
		mEnemy.FullHealth();
		mCameraLock = false;
		mGuideBoard.gameObject.SetActive ( false );
		mGuideMove.gameObject.SetActive( true );
		mAimBar.SetActive(true);

		mGUideMoveText.text = string.Empty;
		yield return StateMachine.InnerState.OnEnter;

		mEnemy.MoveTo(new Vector3(-1564f, 0f, 0f), 1f);
		mGuideMovePic.spriteName = "UIGuide_MoveLeft";
		yield return UtilityStates.Delay (0.2f);
		mGuideMovePic.spriteName = "UIGuide_MoveRight";
		yield return UtilityStates.Delay (0.2f);
		mGuideMovePic.spriteName = "UIGuide_MoveLeft";
		mGUideMoveText.text = TextDataManager.GetData ( (ushort)50412 );
		mGUideMoveText.alpha = 0.5f;
		TweenAlpha.Begin( mGUideMoveText.gameObject,0.3f,1f );
		// Waits until the camera offset percent reaches 0.99 on x.
		while( mCamera.GetOffsetPercent().x < .99f )
		{
			yield return StateMachine.InnerState.OnUpdate;
		}
		
		mCameraLock = true;
		mGuideMove.gameObject.SetActive( false );
		this.mAimBar.SetActive ( false );
		// Relocks the camera and moves the enemy to x 1564 over 2 s, ready for the right-move
		// lesson.
		mEnemy.MoveTo( new Vector3( 1564f,0f,0f ),2f ); 
		yield return StateMachine.InnerState.OnExit;
	}
	private IEnumerable TeachMoveRight()
	{
		// Same pattern as TeachMoveLeft, but waits for the offset percent to fall to -0.99, then
		// returns the enemy to x 0.
		mCameraLock = false;
		mGuideBoard.gameObject.SetActive ( false );
		mGuideMove.gameObject.SetActive( true );
		mAimBar.SetActive(true);
		yield return StateMachine.InnerState.OnEnter;

		mGuideMovePic.spriteName = "UIGuide_MoveRight";
		mGUideMoveText.text = TextDataManager.GetData ( (ushort)50413 );
		mGUideMoveText.alpha = 0.5f;
		TweenAlpha.Begin( mGUideMoveText.gameObject,0.3f,1f );
		while( mCamera.GetOffsetPercent().x > -.99f )
		{
			yield return StateMachine.InnerState.OnUpdate;
		}
		
		mCameraLock = true;
		mGuideMove.gameObject.SetActive( false );
		this.mAimBar.SetActive ( false );
		mEnemy.MoveTo( Vector3.zero,1f ); 
		yield return StateMachine.InnerState.OnExit;
	}
	private IEnumerable TeachCombat()
	{
		// Full controls with a free camera until the enemy's life reaches 0; time is then frozen
		// at scale 0.
		mCameraLock = false;
		mTechingCombat = true;

		mGuideMove.gameObject.SetActive ( false );
		this.mAimBar.SetActive ( true );
		this.mChargeBar.SetActive ( true );
		this.mWeaponBar.SetActive ( true );

		mPlayer.SetState( GuidePlayer.PlayerState.PS_IDLE);
		mGuideBoard.gameObject.SetActive ( false );

		yield return StateMachine.InnerState.OnEnter;

		while( mEnemy.IsAlive() )
			yield return StateMachine.InnerState.OnUpdate;
		
		mCameraLock = true;
		Time.timeScale = 0f;
		mTechingCombat = false;

		yield return StateMachine.InnerState.OnExit;
	}
	private IEnumerable GuideOver()
	{
		// Ending: frozen for 1.2 s with blood and zoom, the enemy falls at time scale 0.3 for 0.9
		// s, then normal speed, the win effect, a 2.1 s wait and the lobby.
		this.mGuideBoard.gameObject.SetActive ( false );
		this.mChargeBar.SetActive ( false );
		this.mCamera.SetCameraSize (.3f);
		this.mCamera.SetOffset (new Vector2 (0f, -42f), true );
		this.mEffects.PlayBloodEffect (0.6f);
		Time.timeScale = 0f;
		yield return UtilityStates.RealDelay ( 1.2f);
		Time.timeScale = 0.3f;
		this.mEnemy.FallCropper ();
		yield return UtilityStates.RealDelay ( 0.9f);
		Time.timeScale = 1f;
		this.mEffects.PlayWinEffect ();
		yield return UtilityStates.Delay ( 2.1f );
		Flow.Instance.LoadLevel("Lobby");
		yield return StateMachine.InnerState.OnExit;
	}
}
