/*
 * Loads the tutorial's assets in two phases. PrepareGame reserves the scene, character parts,
 * mount, enemy weapon and held weapon by bundle and asset name, then starts AssetLoader.Prepare
 * with LoadGame as the callback. LoadGame loads those names, instantiates them and gives the scene
 * and held weapon to the Guide, and the parts, mount and weapon to the Guide's enemy. The names
 * built in both methods must match exactly. LoadGame ends with GuideObjectLoaded, one of the two
 * signals the Guide waits for.
 */
using System;
using UnityEngine;
using static Defines;

public class GuideLoader
{
    public const UInt16 GUIDE_SCENE = 3;
    public const UInt16 GUIDE_CHARACTER_LEVEL = 1;
    public const string GUIDE_CHARACTER_RES = "ZiYaMinion";
    public const UInt16 GUIDE_MOUNT = 11;
    public const UInt16 GUIDE_WEAPON = 31;

    private Guide mGuide;

	// meta	
    public const UInt16 GUIDE_MY_WEAPON = 1;

    public void PrepareGame(Guide guide)
    {
        // Kept for LoadGame, which runs as the Prepare callback.
        mGuide = guide;

		// load scene
        DataStructure.SceneData sceneData = SceneDataManager.GetData(GUIDE_SCENE);
        // The scene's bundle and asset share the name "Scene" plus the scene's resource name.
        AssetLoader.ReserveBundle("Scene" + sceneData.mResourceName);
        AssetLoader.ReserveAsset("Scene" + sceneData.mResourceName, typeof(GameObject));
        
        // load player body
        string bundle = "Char" + GUIDE_CHARACTER_RES;
        AssetLoader.ReserveBundle(bundle);
        // Asset names are "Char", the resource name, the part name and "1", all from the same
        // "Char" bundle.
        string asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.BodyAttack.ToString() + "1";
        AssetLoader.ReserveAsset(asset, typeof(GameObject));

        // load player arm
        asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.ArmAttack.ToString() + "1";
        AssetLoader.ReserveAsset(asset, typeof(GameObject));

		// load player helmet
		asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.HelmetAttack.ToString() + "1";
		AssetLoader.ReserveAsset(asset , typeof(GameObject));
        
        // load player face
        asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.FaceAttack.ToString() + "1";
        AssetLoader.ReserveAsset(asset, typeof(GameObject));
        
        // load player injury face
        asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.FaceInjury.ToString() + "1";
        // Reserved here; LoadGame derives this name from the face attack name with Replace.
        AssetLoader.ReserveAsset(asset, typeof(GameObject));

		// load mount
		GameUtility.MountAssetLoad( GUIDE_MOUNT,0,AvatarAnim.Attack );

        // load weapon
        GameUtility.WeaponAssetLoad(GUIDE_WEAPON, 0, AvatarAnim.Attack);

        // load my weapon object
        DataStructure.WeaponData myWeaponData = WeaponDataManager.GetData(GUIDE_MY_WEAPON);
        AssetLoader.ReserveBundle("Weapon" + myWeaponData.mResourceName);
        AssetLoader.ReserveAsset("Weapon" + myWeaponData.mResourceName + AvatarAnim.Hold.ToString(), typeof(GameObject));

		// LoadGame is passed here and receives the reserved assets by the same names.
		AssetLoader.Prepare(false, LoadGame,null);
    }
    private void LoadGame( object o )
    {
        // scene
        DataStructure.SceneData sceneData = SceneDataManager.GetData(GUIDE_SCENE);
        GameObject sceneGO = GameObject.Instantiate(AssetLoader.Load("Scene" + sceneData.mResourceName, "Scene" + sceneData.mResourceName)) as GameObject;
        // Scene resource and background colour both come from scene data id 3.
        mGuide.SetScene(sceneGO,sceneData.mBackground);

        // my weapon
        DataStructure.WeaponData myWeaponData = WeaponDataManager.GetData(GUIDE_MY_WEAPON);
        GameObject myWeapon = GameObject.Instantiate(AssetLoader.Load("Weapon" + myWeaponData.mResourceName, "Weapon" + myWeaponData.mResourceName + AvatarAnim.Hold.ToString())) as GameObject;
        // The held weapon goes to the Guide, which attaches it to its weapon bar.
        mGuide.SetWeaponObject(myWeapon);

        //////////////////////////////////////////////////////
        /// ENEMY EQUIP
        //////////////////////////////////////////////////////
        GuideEnemy enemy = mGuide.GetEnemy ();
        // The character parts reserved above are instantiated and fitted onto the enemy's image.
        EnemyObject enemyObject = enemy.GetObject ();
		
		// body
		string bundle = "Char" + GUIDE_CHARACTER_RES;
		string asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.BodyAttack.ToString() + "1";
		GameObject bodyGO = GameObject.Instantiate( AssetLoader.Load (bundle, asset )) as GameObject;
		enemyObject.Image.AddBody (bodyGO);
		// arm
		asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.ArmAttack.ToString() + "1";
		GameObject armGO = GameObject.Instantiate( AssetLoader.Load (bundle, asset)) as GameObject;
		enemyObject.Image.AddArm(armGO);
		// helmet
		asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.HelmetAttack.ToString() + "1";
		UnityEngine.Object helmetAsset = AssetLoader.Load (bundle, asset);
        // The helmet is optional: no helmet is added when the load returns null.
        if (helmetAsset != null)
        {
            GameObject helmetGO = GameObject.Instantiate(AssetLoader.Load(bundle, asset)) as GameObject;
            enemyObject.Image.AddHelmet(helmetGO);
        }
		// face
		asset = "Char" + GUIDE_CHARACTER_RES + AvatarPart.FaceAttack.ToString() + "1";
		GameObject faceAttackGO = GameObject.Instantiate( AssetLoader.Load (bundle, asset)) as GameObject;
        // Only the part name changes, since the resource name contains no "Attack", so this yields
        // the FaceInjury name reserved in PrepareGame.
        asset = asset.Replace("Attack", "Injury");
		GameObject faceInjuryGO = GameObject.Instantiate( AssetLoader.Load (bundle, asset)) as GameObject;
		enemyObject.Image.AddFace (faceAttackGO,faceInjuryGO);
		
		// equip mount normal animation
		GameObject mount = GameUtility.MountAssetInstantiate( GUIDE_MOUNT,0, AvatarAnim.Attack );
		// Mount and weapon are skipped when the GameUtility helpers return null.
		if( mount != null )
			enemyObject.Image.AddNormal (mount);
		
		// equip weapon done
		GameObject weapon = GameUtility.WeaponAssetInstantiate( GUIDE_WEAPON,0, AvatarAnim.Attack );
		if( weapon != null )
        enemyObject.Image.AddWeapon (weapon);

        // enemy ready
		mGuide.GuideObjectLoaded ();
    }
}
