/*
 * Plays a level-up celebration: a burst of fireworks at random spots, then the banner fades in
 * while a second, larger burst plays. Fireworks come from a pool in mFireworks, which GrabFirework
 * reuses once an animation stops playing. It adds new instances of FireworkTemplate only when
 * every pooled one is busy.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class LevelUpEffect : MonoBehaviour
{
    public GameObject FireworkTemplate;
    public GameObject Banner;

    private List<UISpriteAnimation> mFireworks = new List<UISpriteAnimation>();

    public IEnumerable StatePlaying()
    {
        // Integer Random.Range excludes the maximum, so this gives 3 or 4 fireworks; the later
        // burst gives 5 to 9.
        int numFireworks = Random.Range(3, 5);
        for (int i = 0; i < numFireworks; ++i)
        {
            UISpriteAnimation firework = GrabFirework();
            // The animation sits on the template's first child, so its parent, the instance root,
            // is what gets positioned.
            firework.transform.parent.localPosition = new Vector3(Random.Range(-500.0f, 500.0f), Random.Range(-350.0f, 350.0f), 0);
            firework.Reset();
            yield return UtilityStates.Delay(Random.Range(0.1f, 0.4f));
        }

        Banner.SetActive(true);
        Banner.GetComponent<UIWidget>().alpha = 0.0f;
        TweenAlpha.Begin(Banner, 0.3f, 1.0f);

        numFireworks = Random.Range(5, 10);
        for (int i = 0; i < numFireworks; ++i)
        {
            UISpriteAnimation firework = GrabFirework();
            firework.transform.parent.localPosition = new Vector3(Random.Range(-500.0f, 500.0f), Random.Range(-350.0f, 350.0f), 0);
            firework.Reset();
            yield return UtilityStates.Delay(Random.Range(0.1f, 0.4f));
        }

        yield return UtilityStates.Delay(0.2f);
    }

    private UISpriteAnimation GrabFirework()
    {
        foreach(UISpriteAnimation ani in mFireworks)
        {
            if (!ani.isPlaying)
            {
                return ani;
            }
        }

        // Each new instance is parented to this effect and added to the pool for later reuse.
        GameObject go = Instantiate(FireworkTemplate) as GameObject;
        GameUtility.SetParent(go.transform, transform);
        UISpriteAnimation firework = go.transform.GetChild(0).GetComponent<UISpriteAnimation>();
        mFireworks.Add(firework);

        return firework;
    }

    public static LevelUpEffect Show()
    {
        GameObject go = Instantiate(Resources.Load("Objects/Effect/LevelUp/LevelUpEffect")) as GameObject;
        if (UIRoot.list.Count > 0)
        {
            UIRoot root = UIRoot.list[0];
            GameUtility.SetParent(go.transform, root.transform);
        }
        return go.GetComponent<LevelUpEffect>();
    }
}
