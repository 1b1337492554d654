/*
 * Spawns a random number of bees whenever the parent enemy casts a spell. Start hooks OnSpellCast
 * onto the parent EnemyObject's Target event, and OnDestroy unhooks it. Each bee is parented under
 * the Game, given a jittered fly time and screen target, and started from the enemy's position
 * shifted by the camera.
 */
using UnityEngine;

public class Bear : MonoBehaviour
{
    public GameObject BeeTemplate;

    public int LowerAmount;
    public int HigherAmount;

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
        // Unity's integer Range excludes the upper bound, so LowerAmount 2 and HigherAmount 5
        // yield 2 to 4 bees, and equal bounds yield none.
        int amount = UnityEngine.Random.Range(LowerAmount, HigherAmount);
        for (int index = 0; index < amount; ++index )
        {
            GameObject newBee = Instantiate(BeeTemplate) as GameObject;
            GameUtility.SetParent(newBee.transform, SingletonMonoBehavior<Game>.Instance.transform);

            GameCamera camera = SingletonMonoBehavior<Game>.Instance.Camera;
            Vector3 cameraPosition = camera.transform.localPosition;
            Vector3 monsterPosition = mOwner.transform.localPosition;
            // Adds the camera's local x and y to the enemy's position so the start point follows
            // the camera; z stays the enemy's own.
            monsterPosition.x += cameraPosition.x;
            monsterPosition.y += cameraPosition.y;

            newBee.GetComponent<Projectile>().FlingDuration += UnityEngine.Random.Range(-0.3f, 0.3f);
            newBee.GetComponent<Projectile>().ScreenTarget += new Vector3((float)UnityEngine.Random.Range(-50, 50), (float)UnityEngine.Random.Range(-20, 20), 0);
            newBee.GetComponent<FlingedBee>().Initialize(monsterPosition);
        }
    }

}
