/*
 * Loads a match in two phases. PrepareGame reserves every bundle and asset the room needs;
 * AssetLoader.Prepare then calls LoadGame, which instantiates the scene, the local weapon,
 * opposing players' avatars, allies and monsters into the Game. Asset names are built from a
 * prefix, a resource name and an animation or part suffix, so names reserved in PrepareGame and
 * PrepareMonster must match those loaded in LoadGame and BuildMonsterAvatar. mSelfTeam, set in
 * PrepareGame, decides in both phases which members are enemies.
 */
using System.Collections.Generic;
using UnityEngine;
using DataStructure;


public class GameLoader
{
	#region Variable
	private Game				mGame			= null;
	/// <summary>
	/// Stays 0 if the local player is not found in the room; members of team 0 then count as the
	/// local side.
	/// </summary>
	private short				mSelfTeam		= 0;
	#endregion

	public GameLoader()
	{

	}

	public void PrepareGame(Game game)
	{
		// Kept for LoadGame, which runs later as a callback and has no other way to reach the
		// game.
		mGame = game;

		DataStructure.GamePlayer gamePlayer = LocalUser.GameRoom.GetLocalGamePlayer();
		if (gamePlayer != null)
			mSelfTeam = gamePlayer.mTeam;

		// Scene
		SceneData sceneData = SceneDataManager.GetData(LocalUser.GameRoom.GetGameScene());
		// The bundle and the asset share one name; a resource name "Forest" gives "SceneForest"
		// for both.
		AssetLoader.ReserveBundle("Scene" + sceneData.mResourceName);
		AssetLoader.ReserveAsset("Scene" + sceneData.mResourceName, typeof(GameObject));

		// Player
		foreach (KeyValuePair<short, DataStructure.GamePlayer> pair in LocalUser.GameRoom.GetMembers())
		{
			// Only opposing members need attack avatars, so same-team members get no assets
			// reserved.
			if (pair.Value.mTeam != mSelfTeam)
			{
				GameUtility.CharacterAssetLoad(pair.Value.mCharacter, pair.Value.mCharacterLevel, pair.Value.mCostumeCharacter, Defines.AvatarAnim.Attack);
				GameUtility.MountAssetLoad(pair.Value.mMount, pair.Value.mCostumeMount, Defines.AvatarAnim.Attack);
				GameUtility.WeaponAssetLoad(pair.Value.mWeapon, pair.Value.mCostumeWeapon, Defines.AvatarAnim.Attack);
			}
		}

		// Monster
		foreach (KeyValuePair<short, ushort> pair in LocalUser.GameRoom.GetMonsters())
			PrepareMonster(pair.Value);

		// Potential spawns are reserved but not instantiated in LoadGame, so BuildMonsterAvatar
		// can later load their already-prepared assets.
		foreach(ushort kind in LocalUser.GameRoom.GetPotentialSpawns())
			PrepareMonster(kind);

		// The local player's own weapon is reserved with the Hold animation, not Attack.
		WeaponData weaponData = WeaponDataManager.GetData(LocalUser.Instance.GetAccount().mPlayerInfo.mWeapon);
		AssetLoader.ReserveBundle("Weapon" + weaponData.mResourceName);
		AssetLoader.ReserveAsset("Weapon" + weaponData.mResourceName + Defines.AvatarAnim.Hold.ToString(), typeof(GameObject));

		// LoadGame is passed as the callback for when the reserved assets are ready.
		AssetLoader.Prepare(false, LoadGame, null);
	}

	/// <summary>
	/// Each non-empty resource name adds a bundle and its attack assets; an empty name skips that
	/// part. Character parts take the suffix "1", so a name X gives "CharXBodyAttack1".
	/// </summary>
	private void PrepareMonster(ushort kind)
	{
		MonsterData monsterData = MonsterDataManager.GetData(kind);

		if (monsterData.mCharacterResName != string.Empty)
		{
			string bundle = "Char" + monsterData.mCharacterResName;
			AssetLoader.ReserveBundle(bundle);

			string asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.BodyAttack.ToString() + "1";
			AssetLoader.ReserveAsset(asset, typeof(GameObject));
			asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.ArmAttack.ToString() + "1";
			AssetLoader.ReserveAsset(asset, typeof(GameObject));
			asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.HelmetAttack.ToString() + "1";
			AssetLoader.ReserveAsset(asset, typeof(GameObject));
			asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.FaceAttack.ToString() + "1";
			AssetLoader.ReserveAsset(asset, typeof(GameObject));
			asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.FaceInjury.ToString() + "1";
			AssetLoader.ReserveAsset(asset, typeof(GameObject));
		}

		if (monsterData.mMountResName != string.Empty)
		{
			AssetLoader.ReserveBundle("Mount" + monsterData.mMountResName);
			AssetLoader.ReserveAsset("Mount" + monsterData.mMountResName + Defines.AvatarAnim.Attack.ToString(), typeof(GameObject));
		}

		if (monsterData.mWeaponResName != string.Empty)
		{
			AssetLoader.ReserveBundle("Weapon" + monsterData.mWeaponResName);
			AssetLoader.ReserveAsset("Weapon" + monsterData.mWeaponResName + Defines.AvatarAnim.Attack.ToString(), typeof(GameObject));
		}

		if (monsterData.mMonsterResName != string.Empty)
		{
			string bundle = "Monster" + monsterData.mMonsterResName;
			string asset = "Monster" + monsterData.mMonsterResName + Defines.AvatarAnim.Attack.ToString();
			AssetLoader.ReserveBundle(bundle);
			AssetLoader.ReserveAsset(asset, typeof(GameObject));
		}
	}

	/// <summary>
	/// Repeats the scene and weapon lookups from PrepareGame so the loaded names match the reserved
	/// ones.
	/// </summary>
	private void LoadGame(object o)
	{
		// Load scene
		SceneData sceneData = SceneDataManager.GetData(LocalUser.GameRoom.GetGameScene());

		GameObject scene = Object.Instantiate(AssetLoader.Load("Scene" + sceneData.mResourceName, "Scene" + sceneData.mResourceName)) as GameObject;
		mGame.SetScene(scene, sceneData);

		// Player
		WeaponData weaponData = WeaponDataManager.GetData(LocalUser.Instance.GetAccount().mPlayerInfo.mWeapon);
		GameObject weapon = Object.Instantiate(AssetLoader.Load("Weapon" + weaponData.mResourceName, "Weapon" + weaponData.mResourceName + Defines.AvatarAnim.Hold.ToString())) as GameObject;
		mGame.SetWeaponObject(weapon);

		foreach (KeyValuePair<short, DataStructure.GamePlayer> pair in LocalUser.GameRoom.GetMembers())
		{
			if (pair.Value.mTeam != mSelfTeam)
			{
				// Each enemy is keyed by member slot and has a single object; its Image receives
				// the avatar parts.
				GameEnemy enemy = mGame.AddEnemy(pair.Key);
				EnemyObject enemyObject = enemy.GetOnlyObject();

				// Attack avatar
				{
					// Body
					GameObject body = GameUtility.CharacterAssetInstantiate(pair.Value.mCharacter, pair.Value.mCharacterLevel, pair.Value.mCostumeCharacter, Defines.AvatarAnim.Attack, Defines.AvatarPart.BodyAttack);
					// Each part is optional: a null from the instantiate helper leaves that part
					// out.
					if (body != null)
						enemyObject.Image.AddBody(body);

					// Arm
					GameObject arm = GameUtility.CharacterAssetInstantiate(pair.Value.mCharacter, pair.Value.mCharacterLevel, pair.Value.mCostumeCharacter, Defines.AvatarAnim.Attack, Defines.AvatarPart.ArmAttack);
					if (arm != null)
						enemyObject.Image.AddArm(arm);

					// Helmet
					GameObject helmet = GameUtility.CharacterAssetInstantiate(pair.Value.mCharacter, pair.Value.mCharacterLevel, pair.Value.mCostumeCharacter, Defines.AvatarAnim.Attack, Defines.AvatarPart.HelmetAttack);
					if (helmet != null)
						enemyObject.Image.AddHelmet(helmet);

					// Face
					GameObject faceAttack = GameUtility.CharacterAssetInstantiate(pair.Value.mCharacter, pair.Value.mCharacterLevel, pair.Value.mCostumeCharacter, Defines.AvatarAnim.Attack, Defines.AvatarPart.FaceAttack);
					GameObject faceInjury = GameUtility.CharacterAssetInstantiate(pair.Value.mCharacter, pair.Value.mCharacterLevel, pair.Value.mCostumeCharacter, Defines.AvatarAnim.Attack, Defines.AvatarPart.FaceInjury);
					// A face is added only if both the attack and the injury versions exist.
					if (faceAttack != null && faceInjury != null)
						enemyObject.Image.AddFace(faceAttack, faceInjury);

					// Mount
					GameObject mount = GameUtility.MountAssetInstantiate(pair.Value.mMount, pair.Value.mCostumeMount, Defines.AvatarAnim.Attack);
					if (mount != null)
						enemyObject.Image.AddNormal(mount);

					// Weapon
					GameObject weaponA = GameUtility.WeaponAssetInstantiate(pair.Value.mWeapon, pair.Value.mCostumeWeapon, Defines.AvatarAnim.Attack);
					if (weaponA != null)
						enemyObject.Image.AddWeapon(weaponA);
				}
			}
			else if (pair.Value.mAccountID != LocalUser.Instance.GetAccountID())
			{
				mGame.AddAlly(pair.Key);
			}
		}

		foreach (KeyValuePair<short, ushort> pair in LocalUser.GameRoom.GetMonsters())
		{
			GameEnemy monster = mGame.AddEnemy(pair.Key);
			EnemyObject enemyObject = monster.GetOnlyObject();
			BuildMonsterAvatar(enemyObject, pair.Value);
		}

		// Called only after every enemy, ally and monster has been added.
		mGame.GameLoaded();
	}

	/// <summary>
	/// Builds from assets PrepareMonster already reserved. Only the helmet is checked for presence
	/// before it is instantiated; body, arm and face are instantiated directly.
	/// </summary>
	static public void BuildMonsterAvatar(EnemyObject enemyObject, ushort monsterKind)
	{
		MonsterData monsterData = MonsterDataManager.GetData(monsterKind);

		if (monsterData.mCharacterResName != string.Empty)
		{
			string bundle = "Char" + monsterData.mCharacterResName;
			string asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.BodyAttack.ToString() + "1";
			GameObject body = GameObject.Instantiate(AssetLoader.Load(bundle, asset)) as GameObject;
			enemyObject.Image.AddBody(body);

			asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.ArmAttack.ToString() + "1";
			GameObject arm = GameObject.Instantiate(AssetLoader.Load(bundle, asset)) as GameObject;
			enemyObject.Image.AddArm(arm);

			asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.HelmetAttack.ToString() + "1";
			Object assetObject = AssetLoader.Load(bundle, asset);
			if (assetObject != null)
			{
				GameObject helmet = GameObject.Instantiate(AssetLoader.Load(bundle, asset)) as GameObject;
				enemyObject.Image.AddHelmet(helmet);
			}

			asset = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.FaceAttack.ToString() + "1";
			GameObject faceAttack = GameObject.Instantiate(AssetLoader.Load(bundle, asset)) as GameObject;
			
			// Derives the injury face from the attack face name, e.g. "CharXFaceAttack1" becomes
			// "CharXFaceInjury1", matching the name PrepareMonster reserved.
			asset = asset.Replace("Attack", "Injury");
			GameObject faceInjury = GameObject.Instantiate(AssetLoader.Load(bundle, asset)) as GameObject;

			enemyObject.Image.AddFace(faceAttack, faceInjury);
		}

		if (monsterData.mMountResName != string.Empty)
		{
			GameObject mount = GameObject.Instantiate(AssetLoader.Load("Mount" + monsterData.mMountResName, "Mount" + monsterData.mMountResName + Defines.AvatarAnim.Attack.ToString())) as GameObject;
			enemyObject.Image.AddNormal(mount);
		}

		if (monsterData.mWeaponResName != string.Empty)
		{
			GameObject weapon = GameObject.Instantiate(AssetLoader.Load("Weapon" + monsterData.mWeaponResName, "Weapon" + monsterData.mWeaponResName + Defines.AvatarAnim.Attack.ToString())) as GameObject;
			enemyObject.Image.AddWeapon(weapon);
		}

		// The monster body goes through AddNormal, like the mount.
		if (monsterData.mMonsterResName != string.Empty)
		{
			GameObject monster = GameObject.Instantiate(AssetLoader.Load("Monster" + monsterData.mMonsterResName, "Monster" + monsterData.mMonsterResName + Defines.AvatarAnim.Attack.ToString())) as GameObject;
			enemyObject.Image.AddNormal(monster);
		}
	}
}
