/*
 * Shows life as one heart sprite per point: the first SetMaxLife builds the row, and SetLife
 * empties the hearts of lost points and replays two shared particle systems on each of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class IntegralHitPoint : HitPointIndicator
{
    public GameObject HeartTemplate;
    public GameObject ParticleTemplateLayer1;
    public GameObject ParticleTemplateLayer2;
    public float HeartWidth;

    private bool mInitialized;
    private uint mMaxLife;
    private uint mCurrentLife;

    private ParticleSystem mParticleLayer1;
    private ParticleSystem mParticleLayer2;

    private List<UISprite> mHearts = new List<UISprite>();

    public override void SetMaxLife(uint maxLife)
    {
        // Later calls are ignored, so the heart count is fixed by the first maximum, and the
        // particles are created once on the first heart.
        if (!mInitialized) {
            mInitialized = true;
            mMaxLife = mCurrentLife = maxLife;
            for (int i = 0; i < mMaxLife; ++i) {
                UISprite heart = (Instantiate(HeartTemplate) as GameObject).GetComponent<UISprite>();
                GameUtility.SetParent(heart.transform, transform);
                // Hearts step by HeartWidth from minus half the row's width: 5 hearts at width 40
                // sit at -100, -60, -20, 20 and 60.
                heart.transform.localPosition = new Vector3(i * HeartWidth
                    - mMaxLife * HeartWidth * 0.5f, 0f, 0f);
                if (mParticleLayer1 == null) {
                    mParticleLayer1 = (Instantiate(ParticleTemplateLayer1) as GameObject)
                        .GetComponent<ParticleSystem>();
                    GameUtility.SetParent(mParticleLayer1.transform, heart.transform);
                    mParticleLayer2 = (Instantiate(ParticleTemplateLayer2) as GameObject)
                        .GetComponent<ParticleSystem>();
                    GameUtility.SetParent(mParticleLayer2.transform, heart.transform);
                }
                mHearts.Add(heart);
            }
        }
    }

    public override void SetLife(uint life)
    {
        // Only hearts from life up to the previous count are emptied: from 5 to 3, hearts 3 and 4
        // change and the particles end on heart 4. A higher life changes no sprite but still
        // raises the count.
        for (uint i = life; i < mCurrentLife; ++i) {
            UISprite heart = mHearts[(int)i];
            heart.spriteName = "UISBattle_PreyHeart_Empty";
            GameUtility.SetParent(mParticleLayer1.transform, heart.transform);
            GameUtility.SetParent(mParticleLayer2.transform, heart.transform);
            mParticleLayer1.Play();
            mParticleLayer2.Play();
        }
        mCurrentLife = life;
    }
}
