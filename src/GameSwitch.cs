/*
 * Chooses the mode of the Game scene: SwitchTo stores it in a static field that outlives the level
 * load it starts, and Start enables the matching Guide or Game component and destroys the other.
 */
using System;
using UnityEngine;

public class GameSwitch : MonoBehaviour
{
    public enum Type
    {
        Guide,
        Game,
        BossFight
    }

    private static Type mType = Type.Game;

    private void Start()
    {
        // BossFight matches no case, so both components stay as they are.
        switch (mType) {
        case Type.Guide:
            gameObject.GetComponent<Guide>().enabled = true;
            Destroy(gameObject.GetComponent<Game>());
            break;
        case Type.Game:
            gameObject.GetComponent<Game>().enabled = true;
            Destroy(gameObject.GetComponent<Guide>());
            break;
        }
    }

    public static void SwitchTo(Type type)
    {
        mType = type;
        SingletonMonoBehavior<Flow>.Instance.LoadLevel("Game", null);
    }
}
