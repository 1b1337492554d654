/*
 * Spawns one fox tail object each time the parent enemy casts a spell, subscribing in Start to the
 * parent EnemyObject's Target and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class Fox : MonoBehaviour
{
    public GameObject TailTemplate;
	public float Duration = 3.0f;

    float mTimer = 0;
    EnemyObject mOwner = null;

	// Use this for initialization
	void Start ()
    {
        mOwner = transform.parent.GetComponent<EnemyObject>();
        if(mOwner != null)
        {
            mOwner.Target.OnSpellCast += new GameEnemy.SpellHandler(OnSpellCast);
        }
	}

    void OnDestroy()
    {
        if (mOwner != null)
        {
            mOwner.Target.OnSpellCast -= new GameEnemy.SpellHandler(OnSpellCast);
        }
    }

    void OnSpellCast(Defines.GameSpell spellID, System.IO.BinaryReader br)
    {
        GameObject newTail = Instantiate(TailTemplate) as GameObject;
        // The tail is initialized before it is parented under the Game, and it takes no start
        // position.
        newTail.GetComponent<FoxTail>().Initialize();
        GameUtility.SetParent(newTail.transform, SingletonMonoBehavior<Game>.Instance.transform);
    }
}
