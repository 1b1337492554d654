/*
 * Presents a palanquin boss on the client by finding its tent, body, cover and bloodlust parts
 * under the owner's image and hooking the owner's target events for game start and server spell
 * casts. Spell casts become projectiles, screen effects, player damage or phase changes, and
 * projectile or screen interactions are reported back as Slice and Wipe packets through the
 * forward server proxy. Three state machines, all ticked in Update, run independent timed
 * sequences: tent reopening, phase cutscenes and the injury flash.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class ZiYa : MonoBehaviour
{
	public GameObject TaijiTemplate;
	public GameObject GourdTemplate;
	public GameObject ScrollTemplate;
	public GameObject ScrolOpenedlTemplate;

	private EnemyObject mOwner;
	
	private Transform mZiYaImage;
	// 人和轎
	private Transform mBody;

	// 身體
	private Transform mBodyNormal;
	private Transform mBodyInjury;
	// 帳篷
	private Transform mTent;

	private Transform mTentClose;
	private Transform mTentOpen;

	private Transform mCover;
	private Transform mBloodlust;

	private GameObject mScrollOpened;

	/// <summary>
	/// Holds only the tent-open timer; OpenTent clears it first, so back-to-back casts restart the
	/// one-second close delay instead of stacking several.
	/// </summary>
	private StateMachine mStateMachine = new StateMachine();
	/// <summary>
	/// Runs StatePhaseChange sequences pushed by EnterPhase for phases other than 0.
	/// </summary>
	private StateMachine mStateMachinePhase = new StateMachine();
	/// <summary>
	/// Runs the short injury flash pushed by Injury.
	/// </summary>
	private StateMachine mStateMachineInjury = new StateMachine();
	
	void Start()
	{
		mOwner = transform.parent.GetComponent<EnemyObject>();
		if(mOwner != null)
		{
			mOwner.Target.OnSpellCast += OnSpellCast;
			mOwner.Target.OnGameStart += OnGameStart;
		}

		mZiYaImage = mOwner.Image.transform.Find("Normal").GetChild(0);

		mBody = mZiYaImage.Find("Palanquin/Body");

		mBodyNormal = mZiYaImage.Find("Palanquin/Body/Normal");
		mBodyInjury = mZiYaImage.Find("Palanquin/Body/Injury");
		
		mTent = mZiYaImage.Find("Palanquin/Tent");

		mTentClose = mZiYaImage.Find("Palanquin/Tent/Close");
		mTentOpen = mZiYaImage.Find("Palanquin/Tent/Open");
		mTent.gameObject.SetActive(false);
		mTentOpen.gameObject.SetActive(false);

		mBodyInjury.gameObject.SetActive(false);

		mCover = mZiYaImage.Find("Palanquin/Cover");
		mCover.gameObject.SetActive(false);

		mBloodlust = mZiYaImage.Find("Palanquin/Body/Bloodlust");
		mBloodlust.gameObject.SetActive(false);

		mOwner.Image.SetRider(mBody);
	}

	void Update()
	{
		mStateMachine.Update();
		mStateMachinePhase.Update();
		mStateMachineInjury.Update();
	}

	void OnDestroy()
	{
		if(mOwner != null)
		{
			mOwner.Target.OnSpellCast -= OnSpellCast;
			mOwner.Target.OnGameStart -= OnGameStart;
		}
	}

	/// <summary>
	/// Shows the intro dialogue with time scale 0, so the one-second wait uses RealDelay, unlike
	/// the later Delay calls. Then the tent drops in with a bounce, and after 0.5 s the body is
	/// hidden and phase 0 enables only the tent collision layer.
	/// </summary>
	private IEnumerable OnGameStart()
	{
		Game.Instance.Dialogue.Show(TextDataManager.GetData(50600), 0.0f);
		
		Time.timeScale = 0.0f;
		
		yield return UtilityStates.RealDelay(1.0f);
		
		Game.Instance.Dialogue.Hide();
		
		Time.timeScale = 1.0f;
		
		mTent.gameObject.SetActive(true);

		mTent.localPosition = new Vector3(-9, 444, 0);

		TweenPosition twp = TweenPosition.Begin(mTent.gameObject, 0.5f, new Vector3(-9, 171, 0));
		twp.method = UITweener.Method.BounceIn;

		yield return UtilityStates.Delay(0.5f);

		mBody.gameObject.SetActive(false);
		EnterPhase(0);

		yield return UtilityStates.Delay(0.2f);
	}

	/// <summary>
	/// Each case reads its payload from br in a fixed order and type, for example GOURD_HIT reads
	/// an Int16 projectile ID then a UInt32 damage. Some values are read but unused, and an
	/// unlisted spell ID reads nothing.
	/// </summary>
	private void OnSpellCast(Defines.GameSpell spellID, BinaryReader br)
	{
		switch(spellID)
		{
		case Defines.GameSpell.GS_ZIYA_TAIJI:
			uint uiTaijiDamage = br.ReadUInt32();
			OnSpellTaiji(uiTaijiDamage);
			break;
		case Defines.GameSpell.GS_ZIYA_GOURD_OUT:
			short sGourdOutProjectileID = br.ReadInt16();
			OnSpellGourd(sGourdOutProjectileID);
			break;
		case Defines.GameSpell.GS_ZIYA_GOURD_HIT:
			short sGourdHitProjectileID = br.ReadInt16();
			uint uiGourdHitDamage = br.ReadUInt32();
			OnGourdHit(uiGourdHitDamage);
			break;
		case Defines.GameSpell.GS_ZIYA_SCROLL_OUT:
			OnSpellScroll();
			break;
		case Defines.GameSpell.GS_ZIYA_SCROLL_HIT:
			short sScrollScreenID = br.ReadInt16();
			OnScrollHit(sScrollScreenID);
			break;
		case Defines.GameSpell.GS_ZIYA_SCROLL_DOT:
			short sScrollScreenID2 = br.ReadInt16();
			uint uiScrollDotDamage = br.ReadUInt32();
			OnScrollDot(uiScrollDotDamage);
			break;
		case Defines.GameSpell.GS_PHASE_CHAGE:
			ushort usPhase = br.ReadUInt16();
			EnterPhase(usPhase);
			break;
		}
	}

	/// <summary>
	/// Opens the tent and spawns the projectile under Game. Damage reaches the player only when the
	/// projectile's end callback fires OnTaijiHit with the boxed damage value.
	/// </summary>
	private void OnSpellTaiji(uint damge)
	{
		OpenTent();

		GameObject projectile = Instantiate(TaijiTemplate) as GameObject;
		
		GameUtility.SetParent(projectile.transform, Game.Instance.transform);
		
		GameCamera camera = Game.Instance.Camera;
		
		Vector3 vCameraPosition = camera.transform.localPosition;
		Vector3 vStartPosition = mOwner.transform.localPosition;
		
		// Only x and y are shifted by the camera; z stays the owner's. Example: owner (100, 50, 0)
		// with camera (20, -10, -5) gives a start of (120, 40, 0).
		vStartPosition.x += vCameraPosition.x;
		vStartPosition.y += vCameraPosition.y;
		
		Projectile projectileScript = projectile.GetComponent<Projectile>();
		projectileScript.Initialize(vStartPosition);
		projectileScript.SetEndCallback(OnTaijiHit, damge);
	}

	/// <summary>
	/// Unlike Taiji, the hit callback only reports a slice to the server; the resulting damage
	/// arrives later as GS_ZIYA_GOURD_HIT.
	/// </summary>
	private void OnSpellGourd(short projectileID)
	{
		OpenTent();

		GameObject projectile = Instantiate(GourdTemplate) as GameObject;
		
		GameUtility.SetParent(projectile.transform, Game.Instance.transform);
		
		GameCamera camera = Game.Instance.Camera;
		
		Vector3 vCameraPosition = camera.transform.localPosition;
		Vector3 vStartPosition = mOwner.transform.localPosition;
		
		vStartPosition.x += vCameraPosition.x;
		vStartPosition.y += vCameraPosition.y;
		
		Projectile projectileScript = projectile.GetComponent<Projectile>();
		projectileScript.Initialize(vStartPosition);
		projectileScript.SetHitCallback(OnGourdSlice, projectileID);
	}

	private void OnTaijiHit(object data)
	{
		// The unboxing cast must match exactly, so the callback data must be a boxed uint, as
		// passed from OnSpellTaiji.
		uint taijiDamage = (uint)data;
		
		Game.Instance.Camera.Injury();
		Game.Instance.Effect.PlayInjuryEffect(false);
		Game.Instance.GamePlayer.ShowDamage(taijiDamage);
	}

	private void OnGourdSlice(object data)
	{
		short projectileID = (short)data;
		
		// Packet layout is a ushort message code followed by the Int16 projectile ID. UpdateHeader
		// runs after all pushes, and without a forward proxy nothing is sent.
		NetPacket packet = new NetPacket();
		
		packet.Push((ushort)UserMessage.Slice);
		packet.Push(projectileID);
		
		packet.UpdateHeader();
		
		ServerProxyManager serverProxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		
		if (serverProxy != null)
		{
			serverProxy.Send(packet);
		}
	}

	private void OnGourdHit(uint damage)
	{
		Game.Instance.Camera.HeadInjury();
		Game.Instance.Effect.PlayInjuryEffect(true);
		Game.Instance.GamePlayer.ShowDamage(damage);
	}

	/// <summary>
	/// No callback is attached; the screen effect is created only when the server sends
	/// GS_ZIYA_SCROLL_HIT.
	/// </summary>
	private void OnSpellScroll()
	{
		OpenTent();

		GameObject projectile = Instantiate(ScrollTemplate) as GameObject;
		
		GameUtility.SetParent(projectile.transform, Game.Instance.transform);
		
		GameCamera camera = Game.Instance.Camera;
		
		Vector3 vCameraPosition = camera.transform.localPosition;
		Vector3 vStartPosition = mOwner.transform.localPosition;
		
		vStartPosition.x += vCameraPosition.x;
		vStartPosition.y += vCameraPosition.y;
		
		Projectile projectileScript = projectile.GetComponent<Projectile>();
		
		projectileScript.Initialize(vStartPosition);
	}

	private void OnScrollHit(short screenID)
	{
		GameObject effect = (GameObject)Instantiate(ScrolOpenedlTemplate);
		
		GameUtility.SetParent(effect.transform, Game.Instance.transform);

		// Only the latest spawned screen effect is remembered, and OnScrollDot pulses that one.
		mScrollOpened = effect;
		
		ScreenMask screenMask = effect.GetComponent<ScreenMask>();
		
		screenMask.Initialize();
		
		// When the player wipes the mask, OnScrollWipe sends a Wipe packet carrying this screen
		// ID.
		screenMask.SetWipeCallback(OnScrollWipe, screenID);
	}

	private void OnScrollWipe(object data)
	{
		short screenID = (short)data;
		
		// 發送封包
		NetPacket packet = new NetPacket();
		packet.Push((ushort)UserMessage.Wipe);
		packet.Push(screenID); 
		
		packet.UpdateHeader();
		
		ServerProxyManager serverProxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		
		if (serverProxy != null)
		{
			serverProxy.Send(packet);
		}	
	}

	private void OnScrollDot(uint damage)
	{
		if(mScrollOpened != null)
		{
			// Resetting to scale 1 before tweening to 1.2 makes every damage tick pulse from the
			// same size. With no opened scroll, only the damage is shown.
			mScrollOpened.transform.localScale = Vector3.one;
			TweenScale.Begin(mScrollOpened, 0.3f, new Vector3(1.2f, 1.2f, 1.0f));
		}

		Game.Instance.Camera.Injury();
		
		Game.Instance.Effect.PlayInjuryEffect(false);
		
		Game.Instance.GamePlayer.ShowDamage(damage);	
	}

	private void OpenTent()
	{
		// Swaps to the open sprite and plays its animation; StateTentOpen swaps back after one
		// second.
		mTentOpen.gameObject.SetActive(true);
		mTentClose.gameObject.SetActive(false);
		
		mTentOpen.GetComponent<UITextureAnimation>().PlayFoward();
		
		mStateMachine.Clear();
		mStateMachine.PushState(StateTentOpen(1.0f));
	}

	private IEnumerable StateTentOpen(float duration)
	{
		yield return UtilityStates.Delay(duration);
		
		mTentOpen.gameObject.SetActive(false);
		
		mTentClose.gameObject.SetActive(true);
	}

	/// <summary>
	/// Sets which collision layers react to shots, then queues the visual transition. Phase 0 gets
	/// no transition because OnGameStart already handled its visuals, and phases above 4 leave
	/// collision unchanged.
	/// </summary>
	private void EnterPhase(ushort phase)
	{
		// 設定碰撞
		switch(phase)
		{
		case 0:
			mOwner.SetCollisonLayerEnable(new short[]{(short)Defines.ZiYaLayer.Tent});
			break;
		case 1:
			mOwner.SetCollisonLayerEnable(new short[]{(short)Defines.ZiYaLayer.Body, (short)Defines.ZiYaLayer.Head}); // 對子彈做反應
			break;
		case 2:
			mOwner.SetCollisonLayerEnable(new short[]{}); // 轎子被打掉期間，不能對子彈做反應
			break;
		case 3:
			mOwner.SetCollisonLayerEnable(new short[]{(short)Defines.ZiYaLayer.Body, (short)Defines.ZiYaLayer.Head}); // 對子彈做反應
			break;
		case 4:
			mOwner.SetCollisonLayerEnable(new short[]{(short)Defines.ZiYaLayer.Body, (short)Defines.ZiYaLayer.Head}); // 對子彈做反應
			break;
		}
		
		if(phase != 0)
		{
			mStateMachinePhase.PushState(StatePhaseChange(phase));
		}
	}

	private IEnumerable StatePhaseChange(ushort phase)
	{
		// Phase 1 reveals the body while the tent spins to 120 degrees and falls away under the
		// given gravity, then hides both tent and cover.
		if(phase == 1)
		{
			mBody.gameObject.SetActive(true);
			
			TweenRotation.Begin(mTent.gameObject, 0.5f, Quaternion.Euler(new Vector3(0, 0, 120.0f))).ignoreTimeScale = false;
			
			yield return Movement.FreeFall(mTent.gameObject, new Vector3(-1500, 2000, 0), 0.5f, new Vector3(0, -8000, 0));

			mCover.gameObject.SetActive(false);
			mTent.gameObject.SetActive(false);
		}
		else if(phase == 2)
		{
			// Phase 2 freezes into a cutscene, zooms the camera and locks the owner's position
			// before the dialogue, then restores play state and size after the cover appears.
			Game.Instance.SetState(Game.GameState.GS_CUTSCENE);
			Game.Instance.Camera.SetOffset(new Vector2(0.0f, -42f), true);
			Game.Instance.Camera.SetCameraSize(0.4f);
			
			mOwner.LockPosition = true;
			
			yield return UtilityStates.Delay(0.5f);
			
			// The dialogue text ID is offset by the phase: phase 2 reads 50602 and phase 3 reads
			// 50603.
			Game.Instance.Dialogue.Show(TextDataManager.GetData((ushort)(50600 + phase)), 0.0f);
			
			Time.timeScale = 0.0f;
			
			yield return UtilityStates.RealDelay(1.0f);
			
			Game.Instance.Dialogue.Hide();
			
			Time.timeScale = 1.0f;
			
			mCover.gameObject.SetActive(true);
			
			Component[] psArray = mCover.GetComponentsInChildren(typeof(ParticleSystem));
			foreach(ParticleSystem ps in psArray)
			{
				// This scales the current start size, so each run of phase 2 compounds it, giving
				// 0.8 then 0.64 of the first value.
				ps.startSize *= 0.8f;
			}
			
			// The owner fades to half alpha and its panel is pushed to depth -10 while the cover
			// is up.
			TweenAlpha.Begin(mOwner.gameObject, 0.5f, 0.5f);
			
			UIPanel panel = mOwner.gameObject.GetComponent<UIPanel>();
			if(panel != null)
			{
				panel.depth = -10;
			}
			
			yield return UtilityStates.Delay(0.5f);
			
			Game.Instance.SetState(Game.GameState.GS_PROCESS);
			Game.Instance.Camera.SetCameraSize(1.0f, 0.1f);
			
			mOwner.LockPosition = false;
		}
		else if(phase == 3)
		{
			// Phase 3 uses the same cutscene framing as phase 2 but removes the cover, fades the
			// owner back to full alpha, shows the bloodlust part and darkens both body sprites.
			Game.Instance.SetState(Game.GameState.GS_CUTSCENE);
			Game.Instance.Camera.SetOffset(new Vector2(0.0f, -42f), true);
			Game.Instance.Camera.SetCameraSize(0.4f);
			
			mOwner.LockPosition = true;
			
			yield return UtilityStates.Delay(0.5f);
			
			Game.Instance.Dialogue.Show(TextDataManager.GetData((ushort)(50600 + phase)), 0.0f);
			
			Time.timeScale = 0.0f;
			
			yield return UtilityStates.RealDelay(1.0f);
			
			Game.Instance.Dialogue.Hide();
			
			Time.timeScale = 1.0f;

			mCover.gameObject.SetActive(false);

			TweenAlpha.Begin(mOwner.gameObject, 0.5f, 1.0f);
			
			mBloodlust.gameObject.SetActive(true);
			
			// The tint is roughly (0.318, 0.267, 0.267), and it is applied to both normal and
			// injury sprites so the flash keeps the same shade.
			TweenColor.Begin(mBodyNormal.gameObject, 0.5f, new Color(81.0f/255.0f, 68.0f/255.0f, 68.0f/255.0f));
			TweenColor.Begin(mBodyInjury.gameObject, 0.5f, new Color(81.0f/255.0f, 68.0f/255.0f, 68.0f/255.0f));
			
			UIPanel panel = mOwner.gameObject.GetComponent<UIPanel>();
			if(panel != null)
			{
				panel.depth = -1;
			}
			
			yield return UtilityStates.Delay(0.5f);
			
			Game.Instance.SetState(Game.GameState.GS_PROCESS);
			Game.Instance.Camera.SetCameraSize(1.0f, 0.1f);
			
			mOwner.LockPosition = false;
		}
		else if(phase == 4)
		{
			// Phase 4 only moves the owner's panel back to depth -10.
			UIPanel panel = mOwner.gameObject.GetComponent<UIPanel>();
			if(panel != null)
			{
				panel.depth = -10;
			}
		}
	}

	/// <summary>
	/// Called by ZiYaDamageShow on body or head hits; each call queues one flash.
	/// </summary>
	public void Injury()
	{
		mStateMachineInjury.PushState(StateInjury());
	}

	/// <summary>
	/// Swaps to the injury sprite for 0.5 s, shifting and tilting the bloodlust part to follow the
	/// injured pose. Its active state is checked again at the end because phase 3 may switch it on
	/// mid-flash.
	/// </summary>
	private IEnumerable StateInjury()
	{
		mBodyInjury.gameObject.SetActive(true);
		mBodyNormal.gameObject.SetActive(false);
		
		if(mBloodlust.gameObject.activeSelf)
		{
			mBloodlust.localPosition = new Vector3(21, 143, 0);
			mBloodlust.localRotation = Quaternion.Euler(new Vector3(0, 0, 11));
		}
		
		yield return UtilityStates.Delay(0.5f);
		
		mBodyInjury.gameObject.SetActive(false);
		mBodyNormal.gameObject.SetActive(true);
		
		if(mBloodlust.gameObject.activeSelf)
		{
			mBloodlust.localPosition = new Vector3(22, 139, 0);
			mBloodlust.localRotation = Quaternion.identity;
		}
	}
}
