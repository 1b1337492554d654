/*
 * Spawns a paw object under the Game each time the parent enemy casts a spell, hooking the handler
 * onto the owner's Target in Start and removing it in OnDestroy.
 */
using UnityEngine;

public class Tiger : MonoBehaviour
{
    public GameObject TigerPawTemplate;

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

    // Update is called once per frame
    void Update ()
    {
	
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
        GameObject newPaw = Instantiate(TigerPawTemplate) as GameObject;
        GameUtility.SetParent(newPaw.transform, SingletonMonoBehavior<Game>.Instance.transform);

        // Initialize takes no position here, and it runs after the paw is parented.
        newPaw.GetComponent<TigerPaw>().Initialize();
    }
}
