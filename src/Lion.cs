/*
 * Launches one boar object whenever the parent enemy casts a spell. The handler is hooked to the
 * parent EnemyObject's Target in Start and unhooked in OnDestroy. The boar is parented under the
 * Game and starts from the enemy's position shifted by the camera's x and y.
 */
using UnityEngine;

public class Lion : MonoBehaviour
{
    public GameObject LionBoarTemplate;

    EnemyObject mOwner = null;

    // Use this for initialization
    void Start()
    {
        mOwner = transform.parent.GetComponent<EnemyObject>();
        if (mOwner != null)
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
        GameObject newBoar = Instantiate(LionBoarTemplate) as GameObject;
        GameUtility.SetParent(newBoar.transform, SingletonMonoBehavior<Game>.Instance.transform);

        GameCamera camera = SingletonMonoBehavior<Game>.Instance.Camera;
        Vector3 cameraPosition = camera.transform.localPosition;
        // mOwner is used without a check, because the handler is only subscribed when Start found
        // an owner.
        Vector3 monsterPosition = mOwner.transform.localPosition;
        monsterPosition.x += cameraPosition.x;
        monsterPosition.y += cameraPosition.y;

        newBoar.GetComponent<FlingedLionBoar>().Initialize(monsterPosition);
    }
}
