/*
 * Overlay singleton that tweens from triple to normal scale over one second, then destroys itself
 * when the Initialize duration runs out in Update or when BlindEnd is called.
 */
using UnityEngine;

public class Blind :SingletonMonoBehavior<Blind>
{
  float length;

	void Update ()
	{
        length -= Time.deltaTime;
        if( length < 0.0f )
        {
            Destroy(gameObject);
        }
    }

    public void Initialize(float FallOffDuration)
    {
        gameObject.transform.localScale = new Vector3(3.0f, 3.0f, 0.0f);
        TweenScale.Begin(gameObject, 1.0f, new Vector3(1.0f, 1.0f, 1.0f));
        length = FallOffDuration;
    }

    public void BlindEnd()
    {
        Destroy(gameObject);
    }
}
