/*
 * Releases a wolf cub object whenever the parent enemy casts a spell, subscribing to the owner's
 * Target event in Start and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class Wolf : MonoBehaviour
{
    public GameObject WolfCubTemplate;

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
            // Removing a new delegate for the same method and instance detaches the one added in
            // Start.
            mOwner.Target.OnSpellCast -= new GameEnemy.SpellHandler(OnSpellCast);
        }
    }

    void OnSpellCast(Defines.GameSpell spellID, System.IO.BinaryReader br)
    {
        GameObject newCub = Instantiate(WolfCubTemplate) as GameObject;
        GameUtility.SetParent(newCub.transform, SingletonMonoBehavior<Game>.Instance.transform);

        GameCamera camera = SingletonMonoBehavior<Game>.Instance.Camera;
        Vector3 cameraPosition = camera.transform.localPosition;
        Vector3 monsterPosition = mOwner.transform.localPosition;
        // The cub starts from the enemy's local position plus the camera's local x and y; z stays
        // the enemy's own.
        monsterPosition.x += cameraPosition.x;
        monsterPosition.y += cameraPosition.y;

        newCub.GetComponent<FlingedWolfCub>().Initialize(monsterPosition);
    }
}
