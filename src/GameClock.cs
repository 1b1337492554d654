/*
 * Counts down from the seconds given to Kickoff and, once fewer than AppearAt seconds remain (or
 * from the start when AppearAt is negative), shows the sprite and label and rewrites the remaining
 * time each frame.
 */
using UnityEngine;

public class GameClock : MonoBehaviour
{
    public UILabel TimeString;
    public float AppearAt = 60f;

    private bool mStarted;
    private float mTimer;

    private void Start()
    {
        GetComponent<UISprite>().enabled = false;
        TimeString.enabled = false;
    }

    private void Update()
    {
        if (mStarted) {
            // Nothing here hides them again, so once shown the clock stays visible.
            if (mTimer < AppearAt || AppearAt < 0f) {
                GetComponent<UISprite>().enabled = true;
                TimeString.enabled = true;
            }
            if (TimeString.enabled) {
                // Minutes and seconds are both rounded up with +0.9, so 59.2 shows as 1:00 and 59.05
                // as 0:59.
                TimeString.text = (int)((mTimer + 0.9) / 60) + ":" + ((int)((mTimer + 0.9) % 60)).ToString("D2");
            }
            mTimer -= Time.deltaTime;
        }
    }

    public void Kickoff(float seconds)
    {
        mStarted = true;
        mTimer = seconds;
    }
}
