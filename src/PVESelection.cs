/*
 * Plays an opening animation for a mode chooser and loads the BossFight or HuntFight scene when
 * one is picked. Start parents the object to the first UIRoot, destroys the Disposable object and
 * pushes the StateUnroll iterator onto a state machine, which Update advances each frame. The
 * iterator tweens the scroll in, then widens the window clip while moving the scroll ends apart,
 * then scales both mode icons in.
 */
using UnityEngine;
using System.Collections;

public class PVESelection : MonoBehaviour
{
	private static PVESelection mInstance = null;

	public GameObject Disposable;
	public UIPanel ScrollRoot;
	public UISprite ScrollLeft;
	public UISprite ScrollRight;
	public UIPanel Window;
	public Transform IconHunt;
	public Transform IconBoss;

	StateMachine mStateMachine = new StateMachine();

	void Start()
	{
		// The parent and the static instance are set only when a UIRoot exists.
		if (UIRoot.list.Count > 0)
		{
			UIRoot uiRoot = UIRoot.list[0];
			GameUtility.SetParent(this.transform, uiRoot.transform);
			mInstance = this;
		}

		DestroyImmediate(Disposable);
		mStateMachine.PushState(StateUnroll());
	}

	void Update()
	{
		mStateMachine.Update();
	}

	public void OnBossFightSelect()
	{
		SingletonMonoBehavior<Flow>.Instance.LoadLevel("BossFight");
	}
	
	public void OnHuntFightSelect()
	{
		SingletonMonoBehavior<Flow>.Instance.LoadLevel("HuntFight");
	}

	public void OnButtonClose()
	{
		Destroy(this.gameObject);
	}

	private IEnumerable StateUnroll()
	{
		// Init states
		Window.gameObject.SetActive(false);
		// Starting state is invisible and scaled ×5, so the tweens below fade it in and shrink it
		// to normal size.
		ScrollRoot.alpha = 0.0f;
		ScrollRoot.transform.localScale = new Vector3(5.0f, 5.0f, 1.0f);
		ScrollLeft.transform.localPosition = new Vector3(-40.0f, -42.0f, 0.0f);
		ScrollRight.transform.localPosition = new Vector3(50.0f, -42.0f, 0.0f);

		// Tween in the scroll
		TweenAlpha.Begin(ScrollRoot.gameObject, 0.5f, 1.0f);
		TweenScale.Begin(ScrollRoot.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
		// Each 0.7 delay is longer than the 0.5 s tweens before it, so the next step starts after
		// they finish.
		yield return UtilityStates.Delay(0.7f);

		// Unroll the scroll
		Window.gameObject.SetActive(true);
		// The icons stay hidden while the window clip opens from 50 to 1552 wide, and they
		// reappear at the end.
		IconHunt.gameObject.SetActive(false);
		IconBoss.gameObject.SetActive(false);
		Window.baseClipRegion = new Vector4(0.0f, 0.0f, 50.0f, 1009.0f);
		TweenPosition.Begin(ScrollLeft.gameObject, 0.5f, new Vector3(-820.0f, -42.0f, 0.0f));
		TweenPosition.Begin(ScrollRight.gameObject, 0.5f, new Vector3(820.0f, -42.0f, 0.0f));
		TweenClipping.Begin(Window.gameObject, 0.5f, new Vector4(0.0f, 0.0f, 1552.0f, 1009.0f));
		yield return UtilityStates.Delay(0.7f);

		// Small shaking of icons
		IconHunt.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
		IconBoss.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
		TweenScale.Begin(IconHunt.gameObject, 0.3f, Vector3.one);
		TweenScale.Begin(IconBoss.gameObject, 0.3f, Vector3.one);
		IconHunt.gameObject.SetActive(true);
		IconBoss.gameObject.SetActive(true);
	} 
}
