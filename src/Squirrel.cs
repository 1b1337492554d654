/*
 * Throws a nut projectile from the parent enemy whenever it casts a spell, subscribing to the
 * owner's Target in Start and unsubscribing in OnDestroy. The nut starts at the enemy's position
 * shifted by the camera's x and y. When its flight ends, the Game's aim is interrupted.
 */
using UnityEngine;

public class Squirrel : MonoBehaviour
{
    public GameObject NutTemplate;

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

    // Update is called once per frame
    void Update ()
    {
	}

    void OnSpellCast(Defines.GameSpell spellID, System.IO.BinaryReader br)
    {
        GameObject newNut = Instantiate(NutTemplate) as GameObject;
        GameUtility.SetParent(newNut.transform, SingletonMonoBehavior<Game>.Instance.transform);

        GameCamera camera = SingletonMonoBehavior<Game>.Instance.Camera;
        Vector3 cameraPosition = camera.transform.localPosition;
        Vector3 monsterPosition = mOwner.transform.localPosition;
        monsterPosition.x += cameraPosition.x;
        monsterPosition.y += cameraPosition.y;

        Projectile projectile = newNut.GetComponent<Projectile>();
        projectile.Initialize(monsterPosition);
        projectile.SetFlyEndCallback(InterruptAim);
    }

    /// <summary>
    /// Reached through the projectile's fly-end callback; the data argument is not used.
    /// </summary>
    void InterruptAim(object data)
    {
        SingletonMonoBehavior<Game>.Instance.InterruptAim();
    }
}
