/*
 * Places enemies on numbered tracks and animates them on and off screen. A lazily created instance
 * keeps a sorted map from track to enemy. Spawn builds the avatar and sends prey in from the far
 * left or monsters in from a side, each on a free track that sets its height, scale and panel
 * depth. Movement scripts stay off during each entry tween and are turned back on by its finish
 * callback. Despawned enemies tween away, then are removed from the Game and destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using DataStructure;

public class GameSpawner : MonoBehaviour
{
	/// <summary>
	/// Tracks run from -50 to -1, because the integer random range and the fallback scan both
	/// exclude HigherTrack.
	/// </summary>
	const int LowerTrack	= -50;
	const int HigherTrack	= 0;
	const float Multiplier	= 2.5f;
	const float ViewingDistance	= 1000.0f;

	const float AppearLocation	= -3000.0f;
	const float LetGoLocation	= -1500.0f;

	const float VanishingOffset	= 4000.0f;

	const float DespawnDuration	= 3.0f;

    /// <summary>
    /// Keyed by track; SortedDictionary makes Align walk the enemies in ascending track order.
    /// </summary>
    SortedDictionary<int, EnemyObject> mTracks = new SortedDictionary<int, EnemyObject>();

    static GameSpawner instance = null;

    void Update()
    {
    }

    void SpawnPrey(EnemyObject enemyObject)
    {
        int track = AssignTrack();
        mTracks.Add(track, enemyObject);

        //Set initial position & scale
		enemyObject.transform.localPosition = new Vector3(AppearLocation, track * Multiplier, 0);
        // Tracks are negative, so lower tracks sit lower and larger: track -20 gives y -50 and
        // scale 1000 / 950, about 1.05, while track -1 gives about 1.0025.
        float scale = ViewingDistance / (ViewingDistance + track * Multiplier);
        enemyObject.transform.localScale = new Vector3(scale, scale, 1);
        Align();

        // Roaming stays off while the entry tween drives the position, and OnReachedLetGoLocation
        // turns it back on.
        GameUtility.SetEnableComponentFromChildren<MonsterRoaming>(enemyObject.gameObject, false);

        //Move to Position
        Vector3 targetPosition = enemyObject.transform.localPosition;
        targetPosition.x = LetGoLocation;
        TweenPosition tween = TweenPosition.Begin(enemyObject.gameObject, 1.5f, targetPosition);

        // Registered as one-shot, so the callback is removed after it fires.
        EventDelegate.Add(tween.onFinished, new EventDelegate(OnReachedLetGoLocation), true);
    }

    public void DespawnAll()
    {
        foreach (KeyValuePair<int, EnemyObject> keyValue in mTracks)
        {
            EnemyObject enemyObject = keyValue.Value;
            GameUtility.SetEnableComponentFromChildren<MonsterRoaming>(enemyObject.gameObject, false);

            //Move to Position
            Vector3 targetPosition = enemyObject.transform.localPosition;
            targetPosition.x += VanishingOffset;
            TweenPosition tween = TweenPosition.Begin(enemyObject.gameObject, DespawnDuration, targetPosition);
            tween.onFinished.Add(new EventDelegate(OnDespawned));
        }

        // Cleared after the loop because the dictionary cannot change while it is being
        // enumerated; the tweens still reach OnDespawned.
        mTracks.Clear();
    }

    void SpawnMonster(EnemyObject enemyObject)
    {
        int track = AssignTrack(false);
        mTracks.Add(track, enemyObject);

        //Set initial position & scale
		enemyObject.transform.localPosition = new Vector3(0, track * Multiplier, 0);
        float scale = ViewingDistance / (ViewingDistance + track * Multiplier);
        enemyObject.transform.localScale = new Vector3(scale, scale, 1);
        Align();

        GameUtility.SetEnableComponentFromChildren<EnemyShift>(enemyObject.gameObject, false);

        // The C# remainder keeps the sign, so track -7 gives -1 and counts as odd. Even tracks
        // enter from x -1000 and stop at -200; odd tracks go from +1000 to +200.
        bool leftOrRight = track % 2 == 0;
        enemyObject.transform.localPosition = new Vector3(ViewingDistance * (leftOrRight ? -1 : 1), enemyObject.transform.localPosition.y, enemyObject.transform.localPosition.z);
        TweenPosition tween = TweenPosition.Begin(enemyObject.gameObject, 0.6f, new Vector3(200 * (leftOrRight ? -1 : 1), enemyObject.transform.localPosition.y, enemyObject.transform.localPosition.z));
        EventDelegate.Add(tween.onFinished, new EventDelegate(OnReachedShiftLocation), true);
    }

    void OnReachedLetGoLocation()
    {
        // UITweener.current identifies which enemy's tween just finished, since one callback
        // serves every spawned enemy.
        EnemyObject enemyObject = UITweener.current.GetComponent<EnemyObject>();
        if (enemyObject != null)
        {
            GameUtility.SetEnableComponentFromChildren<MonsterRoaming>(enemyObject.gameObject, true);
        }
    }

    void OnReachedShiftLocation()
    {
        EnemyObject enemyObject = UITweener.current.GetComponent<EnemyObject>();
        if (enemyObject != null)
        {
            GameUtility.SetEnableComponentFromChildren<EnemyShift>(enemyObject.gameObject, true);
        }
    }

    public void Remove(EnemyObject enemyObject)
    {
        foreach(KeyValuePair<int, EnemyObject> keyValue in mTracks)
        {
            if (keyValue.Value == enemyObject)
            {
                // Breaking right after the removal is required, because continuing to enumerate a
                // modified dictionary throws.
                mTracks.Remove(keyValue.Key);
                break;
            }
        }
    }

	public void Despawn(short id)
	{
		foreach(KeyValuePair<int, EnemyObject> keyValue in mTracks)
		{
			EnemyObject enemyObject = keyValue.Value;
			if (enemyObject.Target.GetID() == id)
			{
				GameUtility.SetEnableComponentFromChildren<MonsterRoaming>(enemyObject.gameObject, false);

				//Move to Position
				Vector3 targetPosition = enemyObject.transform.localPosition;
				targetPosition.x += VanishingOffset;
				TweenPosition tween = TweenPosition.Begin(enemyObject.gameObject, DespawnDuration, targetPosition);
				tween.onFinished.Add(new EventDelegate(OnDespawned));

				mTracks.Remove(keyValue.Key);
				break;
			}
		}
	}

    void OnDespawned()
    {
        EnemyObject enemyObject = UITweener.current.GetComponent<EnemyObject>();
        SingletonMonoBehavior<Game>.Instance.RemoveEnemy(enemyObject.Target.GetID());
        // Destroys the object the EnemyObject sits under, not just the EnemyObject.
        Destroy(enemyObject.transform.parent.gameObject);
    }

    /// <summary>
    /// Gives each enemy's panel a depth in ascending track order: with the defaults the first gets
    /// -1, the next -2, and so on; increment counts up instead.
    /// </summary>
    void Align(int depth = -1, bool increment = false)
    {
        foreach (EnemyObject enemyObject in mTracks.Values)
        {
            //This cannot be replaced by GetComponentInCHildren here if used, remember here if UIPanel is create after game start
            UIPanel panel = enemyObject.gameObject.GetComponent<UIPanel>();
            if (panel == null)
            {
                panel = enemyObject.gameObject.AddComponent<UIPanel>();
            }
            panel.depth = depth;

            if (increment)
            {
                depth++;
            }
            else
            {
                depth--;
            }
        }
    }

    /// <summary>
    /// Random mode draws up to 10 tracks and keeps the first free one. Otherwise, or if every draw
    /// collides, it scans upward from -50 for the first free track. If all tracks are taken, it
    /// returns the last draw, or 0 when random is false.
    /// </summary>
    int AssignTrack(bool random = true)
    {
        int track = 0;
        int tryCount = 0;
        bool assigned = false;
        if (random)
        {
            while(tryCount < 10 && assigned == false)
            {
                track = Random.Range(LowerTrack, HigherTrack);
                assigned = !mTracks.ContainsKey(track);
                ++tryCount;
            }
        }

        if (assigned == false)
        {
            for(int i = LowerTrack; i < HigherTrack; ++i)
            {
                if (mTracks.ContainsKey(i) == false)
                {
                    return i;
                }
            }
        }

        return track;
    }

    public static GameSpawner GetInstance()
    {
        if (instance == null)
        {
            instance = new GameObject("_Spawner", typeof(GameSpawner)).GetComponent<GameSpawner>();
        }
        return instance;
    }

    public void Spawn(EnemyObject enemyObject, ushort monsterKind)
    {
        GameLoader.BuildMonsterAvatar(enemyObject, monsterKind);

        MonsterData data = MonsterDataManager.GetData(monsterKind);
        // The monster kind's data decides between the prey entry and the monster entry.
        if (data.mIsPrey)
        {
            instance.SpawnPrey(enemyObject);
        }
        else
        {
            instance.SpawnMonster(enemyObject);
        }
    }
}
