using UnityEngine;

// A level does the following things:
// - Show the intro animation of the level.
public class LevelIntro : MonoBehaviour {
    /// <summary>
    /// Raised when the intro or outro tween group ends, or at once when there is none to play.
    /// </summary>
    public delegate void TweenOnFinishedHandler();
    public event TweenOnFinishedHandler OnFinished;

    public float Delay = 1;
	public int TweenGroupIntro = 0;
	public int TweenGroupOutro = 0;

	private UIPlayTween mPlayTween;

	// Use this for initialization
	void Start () 
	{
		mPlayTween = GetComponent<UIPlayTween> ();
		// The same handler serves both intro and outro, so listeners cannot tell them apart.
		if (mPlayTween!=null)
			mPlayTween.onFinished.Add (new EventDelegate (RaiseOnFinished));
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Delay>0) 
		{
			Delay-=Time.deltaTime;
			// Strict less-than: when Delay lands exactly on zero the intro never plays.
			if (Delay<0) 
			{
				PlayIntro();
			}
		}
	}
	public void PlayIntro () 
	{
		// A group number of zero or below means no tween, and the event fires straight away.
		if (mPlayTween!=null && TweenGroupIntro>0) 
		{
			mPlayTween.tweenGroup = TweenGroupIntro;
			mPlayTween.Play(true);
		}
		else 
		{
			RaiseOnFinished();
		}
	}
	public void PlayOutro () 
	{
		if (mPlayTween!=null && TweenGroupOutro>0) 
		{
			mPlayTween.tweenGroup = TweenGroupOutro;
			mPlayTween.Play(true);
		}
		else 
		{
			RaiseOnFinished();
		}
	}
	public void RaiseOnFinished () 
	{
		if (OnFinished!=null) 
		{
			OnFinished.Invoke();
		}
	}
}
