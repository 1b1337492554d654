/*
 * Each frame, lights an edge sign when a tracked enemy is off that side of the screen. It uses the
 * Game's enemies if a Game exists, and otherwise the Guide's single enemy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameSign : MonoBehaviour 
{
    private UISprite mSignRight;
    private UISprite mSignLeft;

    void Start()
    {
        // Looked up once; both children must exist with UISprite components.
        mSignRight = transform.Find("SignsL").GetComponent<UISprite>();
        mSignLeft = transform.Find("SignsR").GetComponent<UISprite>();
    }

    /// <summary>
    /// Flags start false, so with no Game or Guide, or no camera, both signs hide. A single
    /// off-screen enemy is enough to set a flag.
    /// </summary>
    void Update()
    {
        Boolean right = false;
        Boolean left = false;

        GameCamera camera = null;

        if (SingletonMonoBehavior<Game>.Instance != null)
        {
            camera = SingletonMonoBehavior<Game>.Instance.Camera;

            if (camera != null)
            {
                foreach (KeyValuePair<Int16, GameEnemy> pair in SingletonMonoBehavior<Game>.Instance.GetEnemies())
                {
                    if (pair.Value.IsLeftOut(camera.GetWorldToScreen().x))
                    {
                        left = true;
                    }
                    if (pair.Value.IsRightOut(camera.GetWorldToScreen().x))
                    {
                        right = true;
                    }
                }
            }
        }
        else if (SingletonMonoBehavior<Guide>.Instance != null)
        {
            camera = SingletonMonoBehavior<Guide>.Instance.Camera;

            if (camera != null)
            {
                GuideEnemy enemy = SingletonMonoBehavior<Guide>.Instance.GetEnemy();

                if (enemy.IsLeftOut(camera.GetWorldToScreen().x))
                {
                    left = true;
                }
                if (enemy.IsRightOut(camera.GetWorldToScreen().x))
                {
                    right = true;
                }
            }
        }

        mSignLeft.gameObject.SetActive(left);
        mSignRight.gameObject.SetActive(right);
    }
}
