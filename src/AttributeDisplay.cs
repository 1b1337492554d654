/*
 * Shows one attribute's name with its current and next value, and plays a short leveling animation
 * that moves the next value onto the current one. Initialize fills the labels; on a repeat call it
 * restores the arrow, the To label's alpha and the To label's x position saved on the first call.
 * TriggerLeveling pushes the animation onto a state machine that Update advances each frame, and
 * Playing reports whether that machine is still busy.
 */
using UnityEngine;
using System.Collections;

public class AttributeDisplay : MonoBehaviour 
{
	public UILabel Name;
	
	public UILabel From;
	
	public UILabel To;
	
	public UISprite Arrow;
	
	public ParticleSystem Particles;
	
	
	bool mInitialized = false;
	
	float mHorizontalOffsetToValue;
	
	StateMachine mStateMachine = new StateMachine();
	
	
	void Start()
	{
		// A render queue of 9999 makes the particle material draw after materials with lower
		// queues.
		Particles.renderer.sharedMaterial.renderQueue = 9999;
	}
	
	// Update is called once per frame
	void Update () 
	{
		mStateMachine.Update();
	}
	
	public void Initialize(string name, int from, int to)
	{	
		if(mInitialized == false)
		{
			mHorizontalOffsetToValue = this.To.transform.localPosition.x;
			
			mInitialized = true;
		}
		else
		{
			//还原状态
			TweenAlpha.Begin(Arrow.gameObject, 0.2f, 1f);
			TweenAlpha.Begin(To.gameObject, 0.2f, 1);
			
			Vector3 pos = To.transform.localPosition;
			pos.x = mHorizontalOffsetToValue;
			
			To.transform.localPosition = pos;
		}
		
		Name.text = name;
		
		
		From.text = from.ToString();
		
		// A negative to means there is no next value, so a dash is shown.
		if(to >= 0)
		{
			To.text = to.ToString();
		}
		else
		{
			To.text = "-";
		}
	}
	
	public bool Playing()
	{
		return mStateMachine.Busy();
	}
	
	public void TriggerLeveling()
	{
		mStateMachine.PushState(StateLeveling());
	}
	
	IEnumerable StateLeveling()
	{
		Arrow.alpha = 0f;
		
		Vector3 pos = From.transform.localPosition;
		
		pos.x += 50f;
		
		TweenPosition.Begin(To.gameObject, 0.2f, pos);
		yield return UtilityStates.Delay(0.1f);
		TweenAlpha.Begin(To.gameObject, 0.2f, 0f);
		// The next value is kept before the label is cleared, so it can be written into From after
		// the second pause.
		string nextValue = To.text;
		
		To.text = string.Empty;
		
		Particles.Play();
		
		TweenScale.Begin(From.gameObject, 0.1f, new Vector3(1.5f, 1.5f, 1f));
		
		yield return UtilityStates.Delay(0.1f);
		
		From.text = nextValue;
		
		TweenScale.Begin(From.gameObject, 0.1f, Vector3.one);
	}
}
