/*
 * Drives an aiming crosshair whose halo shrinks as aiming progresses and whose glow fades in once
 * aiming is complete. Start hides the whole bar plus halo and glow, SetActive toggles the bar,
 * Aiming shows and scales the halo, and Release hides halo and glow again so the next Aiming call
 * starts from a clean state.
 */
using UnityEngine;

public class GameAimBar : MonoBehaviour
{
	private const float MAX_SCALE = 3.0f;
	private const float MIN_SCALE = 0.325f;
	private const float END_SCALE = 0.5f;
	
	private UISprite mCross;
	private UISprite mHalo;
	private UISprite mGlow;
	
	void Start()
	{
		mCross = transform.Find("Cross").GetComponent<UISprite>();
		mHalo = transform.Find("Halo").GetComponent<UISprite>();
		mGlow = transform.Find("Halo/Glow").GetComponent<UISprite>();
		
		gameObject.SetActive(false);
		mHalo.gameObject.SetActive(false);
		mGlow.gameObject.SetActive(false);
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}

	public void SetOnTarget(bool value)
	{
		mCross.color = (value == true) ? Color.red : Color.white;
	}

	public void Aiming(float percent)
	{
		if(mHalo.gameObject.activeSelf == false)
		{
			mHalo.gameObject.SetActive(true);
		}
		
		if(percent != 1.0f)
		{
			// Linear interpolation from MAX_SCALE down to MIN_SCALE: percent 0 gives 3.0, percent
			// 0.5 gives 3.0 + 0.5 * (0.325 - 3.0) = 1.6625, and values just under 1 approach
			// 0.325.
			float scale = MAX_SCALE + (percent * (MIN_SCALE - MAX_SCALE));
			
			mHalo.transform.localScale = new Vector3(scale, scale, 1.0f);
		}
		else
		{
			mHalo.transform.localScale = new Vector3(END_SCALE, END_SCALE, 1.0f);
			
			// The glow stays active until Release, so the fades restart only on the first
			// full-charge call, not on every frame at 1.0.
			if(mGlow.gameObject.activeSelf == false)
			{
				mGlow.gameObject.SetActive(true);
				
				foreach(TweenAlpha fade in mGlow.GetComponents<TweenAlpha>())
				{
					fade.ResetToBeginning();
					fade.PlayForward();
				}
			}
		}
	}

	public void Release()
	{
		mHalo.gameObject.SetActive(false);
		mGlow.gameObject.SetActive(false);
	}
}
