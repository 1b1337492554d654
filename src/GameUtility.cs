/*
 * Static helpers shared across the game: screen-coordinate normalization, small string and array
 * checks, transform and audio conveniences, combat stat totals, avatar asset loading, and UI text
 * and icon setup. The *AssetLoad methods register bundle and prefab names with AssetLoader, and
 * the matching *AssetInstantiate methods build the same names and pass them to AssetLoader.Load,
 * so a naming rule has to be changed in both places. The character, mount and weapon asset methods
 * use the costume id when it is not Defines.InvalidIDUInt16 and otherwise fall back to the base
 * id. CalcBasicsAttributes reads the data managers and the LocalUser singleton, so both must be
 * ready before it runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameUtility
{
	
	/// <summary>
	/// Position with x and z at zero and y at the lowest finite float value.
	/// </summary>
	public static Vector3 Abyss = new Vector3(0.0f, float.MinValue, 0.0f);
	
	/// <summary>
	/// Moves the origin to the screen centre and divides both axes by the screen height, so y runs
	/// from -0.5 to 0.5 and x follows the aspect ratio; on a 1920x1080 screen, (1920, 1080) becomes
	/// about (0.889, 0.5).
	/// </summary>
	public static Vector2	NormalizedScreenPosition(Vector2 screenPos)
	{
		Vector2 normalizedPos = screenPos;
		normalizedPos.x -= Screen.width * 0.5f;
		normalizedPos.y -= Screen.height * 0.5f;
		normalizedPos.x /= Screen.height;
		normalizedPos.y /= Screen.height;
		return normalizedPos;
	}
	
	/// <summary>
	/// Because T is constrained to class, == compares references, so a distinct object with equal
	/// contents is not found; a null element matches a null entry, and a null array throws.
	/// </summary>
	public static bool HasElementInArray<T>(T[] array, T element) where T : class
	{
		for(int i = 0; i < array.Length; ++i)
		{
			if(array[i] == element)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public static string TrimString(string text)
	{
		// Cuts the text at its first null character, so "ab\0cd" returns "ab"; text without one is
		// returned unchanged.
		int count = text.IndexOf('\0');
		if(count >= 0 && count < text.Length)
		{
			return text.Substring(0, count);
		}	
		return text;
	}
	
	public static void SetParent(Transform child, Transform parent)
	{
		// Assigning Transform.parent keeps the world pose and rewrites the local values, so the
		// local position, rotation and scale are saved first and restored afterwards, leaving the
		// child at the same offset relative to its new parent.
		Vector3 pos = child.localPosition;
		Quaternion rot = child.localRotation;
		Vector3 scale = child.localScale;
		child.parent = parent;
		child.localPosition = pos;
		child.localRotation = rot;
		child.localScale = scale;
	}
	
	public static void PlaySound(AudioClip clip, bool loop, GameObject go)
	{
		// Reuses the object's first AudioSource and adds one only if none exists, so one object
		// plays one clip at a time; a new call replaces the clip and restarts playback.
		AudioSource source = go.GetComponent<AudioSource>();
		if(source == null)
		{
			source = go.AddComponent<AudioSource>();
		}
		source.clip = clip;
		source.loop = loop;
		source.Play();
	}
	
	public static void StopSound(GameObject go)
	{
		// Does nothing if the object has no AudioSource, and leaves the component in place.
		AudioSource source = go.GetComponent<AudioSource>();
		if(source != null)
		{
			source.Stop();
		}
	}
	
	public static string ToSpanString(long time)
	{
		// The value is read as TimeSpan ticks of 100 ns. For one full day or more, only the
		// whole-day count with a suffix is returned and the hours are dropped, so 36 hours gives
		// "1" plus the suffix; shorter spans use TimeSpan's own format.
		System.TimeSpan ts = new System.TimeSpan(time);
		if(ts.Days > 0)
		{
			return ts.Days.ToString() + "天";
		}
		else
		{
			return ts.ToString();
		}
	}
	
	/// <summary>
	/// Totals minimum attack, maximum attack and hp for a character, a mount, a weapon, three
	/// costumes and a pet. Flat values and percentages from every source go into shared
	/// accumulators through CalcAttrubuteStats, and the percentages are applied once at the end, so
	/// a percent bonus from any source also scales flat values from all the others. A source whose
	/// lookup returns null is skipped.
	/// </summary>
	public static void CalcBasicsAttributes(ushort characterKind, ushort mountKind, ushort weaponKind, ushort costumeCharacter, ushort costumeMount, ushort costumeWeapon, ushort petKind, out int minAttack, out int maxAttack, out int hp)
	{
		DataStructure.CharacterData cData = CharacterDataManager.GetData(characterKind);
		DataStructure.MountData mountData = MountDataManager.GetData(mountKind);
		DataStructure.WeaponData wData = WeaponDataManager.GetData(weaponKind);
		DataStructure.CostumeData ccData = CostumeDataManager.GetData(costumeCharacter);
		DataStructure.CostumeData ccMountData = CostumeDataManager.GetData(costumeMount);
		DataStructure.CostumeData ccWeaponData = CostumeDataManager.GetData(costumeWeapon);
		DataStructure.PetData pData = PetDataManager.GetData(petKind);
		// Fetched up front, but it is used only to find the owned mount's level.
		Inventory inventory = SingletonMonoBehavior<LocalUser>.Instance.GetInventory();
		
		minAttack = 0;
		maxAttack = 0;
		hp = 0;
		int hpPct = 0;
		int attack = 0;
		int attackPct = 0;
		
		if(cData != null)
		{
			int level = SingletonMonoBehavior<LocalUser>.Instance.GetCharacterLevel(characterKind);
			for(int i = 0; i < Defines.MaxAttributeCount; ++i)
			{
				// Each stat grows linearly with level: base 10 and growth 2 at level 5 give 10 + 4
				// * 2 = 18.
				uint attrValue = cData.mAttributes[i].mBase + (uint)(level - 1) * cData.mAttributes[i].mGrowth;
				CalcAttrubuteStats(cData.mAttributes[i].mKind, attrValue, ref hp, ref hpPct, ref minAttack, ref maxAttack, ref attack, ref attackPct);
			}
			// Base life is added to the flat hp before the percent step, so hp percentages scale
			// it too.
			hp += (int)cData.mBaseLife;
		}
		if(mountData != null)
		{
			Mount mount = inventory.GetItem(Item.ItemType.IT_MOUNT, mountKind) as Mount;
			// A mount that is not in the inventory counts as level 1, which gives its base values.
			int level = (mount == null) ? 1 : mount.GetInstance().mLevel;
			for(int i = 0; i < Defines.MaxAttributeCount; ++i)
			{
				uint attrValue = mountData.mAttributes[i].mBase + (uint)(level - 1) * mountData.mAttributes[i].mGrowth;
				CalcAttrubuteStats(mountData.mAttributes[i].mKind, attrValue, ref hp, ref hpPct, ref minAttack, ref maxAttack, ref attack, ref attackPct);
			}
		}
		if(wData != null)
		{
			// Weapons without mAutoObtain stay at grade 0, that is, base values only.
			int weaponGrade = 0;
			if(wData.mAutoObtain)
			{
				// The grade is how far mastery exceeds the weapon's required level, capped at 3:
				// mastery 7 with required level 5 gives grade 2.
				weaponGrade = Mathf.Clamp(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mMastery - wData.mRequestLevel, 0, 3);
			}
			for(int i = 0; i < Defines.MaxAttributeCount; ++i)
			{
				uint attrValue = wData.mAttributes[i].mBase + (uint)weaponGrade * wData.mAttributes[i].mGrowth;
				CalcAttrubuteStats(wData.mAttributes[i].mKind, attrValue, ref hp, ref hpPct, ref minAttack, ref maxAttack, ref attack, ref attackPct);
			}
			// The weapon's own damage range counts as flat attack on top of its attributes.
			minAttack += (int)wData.mDamageMin;
			maxAttack += (int)wData.mDamageMax;
		}
		// Costume attributes are stored as parallel kind and value arrays; each slot index is read
		// from each of the three costumes that exist.
		for(int i = 0; i < Defines.MaxCostumeAttributeNum; ++i)
		{
			if(ccData != null)
			{
				CalcAttrubuteStats(ccData.mAttributeKind[i], ccData.mAttributeData[i], ref hp, ref hpPct, ref minAttack, ref maxAttack, ref attack, ref attackPct);
			}
			if(ccMountData != null)
			{
				CalcAttrubuteStats(ccMountData.mAttributeKind[i], ccMountData.mAttributeData[i], ref hp, ref hpPct, ref minAttack, ref maxAttack, ref attack, ref attackPct);
			}
			if(ccWeaponData != null)
			{
				CalcAttrubuteStats(ccWeaponData.mAttributeKind[i], ccWeaponData.mAttributeData[i], ref hp, ref hpPct, ref minAttack, ref maxAttack, ref attack, ref attackPct);
			}
		}
		if(pData != null)
		{
			for(int i = 0; i < Defines.MaxPetAttributeNum; ++i)
			{
				CalcAttrubuteStats(pData.mAttributeKind[i], pData.mAttributeData[i], ref hp, ref hpPct, ref minAttack, ref maxAttack, ref attack, ref attackPct);
			}
		}
		// Integer math truncates: hp 200 with 15 percent gives 230. Min 50, max 80, flat attack 10
		// and 20 percent give 72 and 108, because flat attack is added to both ends of the range
		// before scaling.
		hp = hp * (100 + hpPct) / 100;
		minAttack = (minAttack + attack) * (100 + attackPct) / 100;
		maxAttack = (maxAttack + attack) * (100 + attackPct) / 100;
	}
	
	/// <summary>
	/// Adds one attribute value to the accumulator for its kind. Kinds other than the six listed
	/// are ignored, and the unsigned value is cast to int before it is added.
	/// </summary>
	private static void CalcAttrubuteStats(ushort attributeKind, uint attributeData, ref int hp, ref int hpPct, ref int minAttack, ref int maxAttack, ref int attack, ref int attackPct)
	{
		if(attributeKind == (int)Defines.AttributeType.AT_MIN_ATTACK)
		{
			minAttack += (int)attributeData;
		}
		else if(attributeKind == (int)Defines.AttributeType.AT_MAX_ATTACK)
		{
			maxAttack += (int)attributeData;
		}
		else if(attributeKind == (int)Defines.AttributeType.AT_HP)
		{
			hp += (int)attributeData;
		}
		else if(attributeKind == (int)Defines.AttributeType.AT_HP_PCT)
		{
			hpPct += (int)attributeData;
		}
		else if(attributeKind == (int)Defines.AttributeType.AT_ATTACK)
		{
			attack += (int)attributeData;
		}
		else if(attributeKind == (int)Defines.AttributeType.AT_ATTACK_PCT)
		{
			attackPct += (int)attributeData;
		}
	}
	
	/// <summary>
	/// Walks the object and all of its descendants depth-first and sets enabled on the first T
	/// found on each one; objects without a T are skipped, but their children are still visited.
	/// </summary>
	public static void SetEnableComponentFromChildren<T>(GameObject go, bool enabled) where T : MonoBehaviour
	{
		T component = go.GetComponent<T>();
		if(component != null)
		{
			component.enabled = enabled;
		}
		
		foreach(Transform tr in go.transform)
		{
			SetEnableComponentFromChildren<T>(tr.gameObject, enabled);
		}
	}
	
	/// <summary>
	/// Must run while UISpriteAnimation.current is set. It deactivates that animation's object and
	/// then calls Reset on the same component.
	/// </summary>
	public void OnSpriteAnimFinished()
	{
    	UISpriteAnimation.current.gameObject.SetActive(false);
		UISpriteAnimation.current.GetComponent<UISpriteAnimation>().Reset();
	}
	
	/// <summary>
	/// Registers the bundle and prefab names that CharacterAssetInstantiate builds. Idle needs one
	/// prefab and Attack needs five parts (body, arm, helmet, face and injured face); any other
	/// anim value registers only the bundle, and two invalid ids register nothing. Costume prefabs
	/// always end in "1", while base-character prefabs end in the avatar name that
	/// CharacterDataManager.GetAvatarData returns for the given level.
	/// </summary>
	public static void CharacterAssetLoad(ushort character, ushort characterLevel, ushort costumeCharacter, Defines.AvatarAnim anim = Defines.AvatarAnim.Idle)
	{
		string bundleName, assetName;
		if(costumeCharacter != Defines.InvalidIDUInt16)
		{
			DataStructure.CostumeData costumeData = CostumeDataManager.GetData(costumeCharacter);
			//Load Bundle
			bundleName = "Char" + costumeData.mResourceName;
			AssetLoader.ReserveBundle(bundleName);
			//Load Prefab
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.Idle.ToString() + "1";
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.BodyAttack.ToString() + "1";
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.ArmAttack.ToString() + "1";
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.HelmetAttack.ToString() + "1";
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.FaceAttack.ToString() + "1";
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.FaceInjury.ToString() + "1";
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
		}
		else if(character != Defines.InvalidIDUInt16)
		{
			DataStructure.CharacterData charData = CharacterDataManager.GetData(character);
			DataStructure.CharacterAvatarData charAvatarData = CharacterDataManager.GetAvatarData(character, characterLevel);
			//Load Bundle
			bundleName = "Char" + charData.mResourceName;
			AssetLoader.ReserveBundle(bundleName);
			//Load Prefab
			if(anim == Defines.AvatarAnim.Idle)
			{
				// mAvatarNames is indexed by the AvatarPart value, so each part can have its own
				// variant at each level.
				assetName = "Char" + charData.mResourceName + Defines.AvatarPart.Idle.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.Idle];
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Char" + charData.mResourceName + Defines.AvatarPart.BodyAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.BodyAttack];
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + charData.mResourceName + Defines.AvatarPart.ArmAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.ArmAttack];
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + charData.mResourceName + Defines.AvatarPart.HelmetAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.HelmetAttack];
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + charData.mResourceName + Defines.AvatarPart.FaceAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.FaceAttack];
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
				assetName = "Char" + charData.mResourceName + Defines.AvatarPart.FaceInjury.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.FaceAttack];
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
		}
	}
	
	/// <summary>
	/// Mount prefab names append the AvatarAnim name, Idle or Attack, with no variant suffix. Any
	/// other anim value registers only the bundle, and two invalid ids register nothing.
	/// </summary>
	public static void MountAssetLoad(ushort mount, ushort costumeMount, Defines.AvatarAnim anim = Defines.AvatarAnim.Idle)
	{
		string bundleName, assetName;
		if(costumeMount != Defines.InvalidIDUInt16)
		{
			DataStructure.CostumeData costumeData = CostumeDataManager.GetData(costumeMount);
			//Load Bundle
			bundleName = "Mount" + costumeData.mResourceName;
			AssetLoader.ReserveBundle(bundleName);
			//Load Prefab
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Mount" + costumeData.mResourceName + Defines.AvatarAnim.Idle.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Mount" + costumeData.mResourceName + Defines.AvatarAnim.Attack.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
		}
		else if(mount != Defines.InvalidIDUInt16)
		{
			DataStructure.MountData mountData = MountDataManager.GetData(mount);
			//Load Bundle
			bundleName = "Mount" + mountData.mResourceName;
			AssetLoader.ReserveBundle(bundleName);
			//Load Prefab
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Mount" + mountData.mResourceName + Defines.AvatarAnim.Idle.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Mount" + mountData.mResourceName + Defines.AvatarAnim.Attack.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
		}
	}
	
	/// <summary>
	/// Uses the same naming as MountAssetLoad with a "Weapon" prefix. For a costume only Idle and
	/// Attack register a prefab, but for a base weapon every anim other than Idle registers the
	/// Attack prefab.
	/// </summary>
	public static void WeaponAssetLoad(ushort weapon, ushort costumeWeapon, Defines.AvatarAnim anim = Defines.AvatarAnim.Idle)
	{
		string bundleName, assetName;
		if(costumeWeapon != Defines.InvalidIDUInt16)
		{
			DataStructure.CostumeData costumeData = CostumeDataManager.GetData(costumeWeapon);
			//Load Bundle
			bundleName = "Weapon" + costumeData.mResourceName;
			AssetLoader.ReserveBundle(bundleName);
			//Load Prefab
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Weapon" + costumeData.mResourceName + Defines.AvatarAnim.Idle.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Weapon" + costumeData.mResourceName + Defines.AvatarAnim.Attack.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
		}
		else if(weapon != Defines.InvalidIDUInt16)
		{
			DataStructure.WeaponData weaponData = WeaponDataManager.GetData(weapon);
			//Load Bundle
			bundleName = "Weapon" + weaponData.mResourceName;
			AssetLoader.ReserveBundle(bundleName);
			//Load Prefab
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Weapon" + weaponData.mResourceName + Defines.AvatarAnim.Idle.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			else
			{
				assetName = "Weapon" + weaponData.mResourceName + Defines.AvatarAnim.Attack.ToString();
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
		}
	}
	
	/// <summary>
	/// A pet has a single prefab whose name is the same as its bundle's.
	/// </summary>
	public static void PetAssetLoad(ushort pet)
	{
		if(pet != Defines.InvalidIDUInt16)
		{
			string bundleName, assetName;
			DataStructure.PetData petData = PetDataManager.GetData(pet);
			bundleName = "Pet" + petData.mResourceName;
			assetName = "Pet" + petData.mResourceName;
			AssetLoader.ReserveBundle(bundleName);
			AssetLoader.ReserveAsset(assetName, typeof(GameObject));
		}
	}
	
	/// <summary>
	/// A monster can combine up to four resources, and each non-empty resource name registers its
	/// own bundle and idle prefab. The character prefab carries the "1" variant suffix, as costume
	/// characters do, while the mount, weapon and monster prefabs have none.
	/// </summary>
	public static void MonsterAssetLoad(ushort monster)
	{
		if(monster != Defines.InvalidIDUInt16)
		{
			string bundleName, assetName;
			DataStructure.MonsterData monsterData = MonsterDataManager.GetData(monster);
			if(monsterData.mCharacterResName != string.Empty)
			{
				bundleName = "Char" + monsterData.mCharacterResName;
				assetName = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.Idle.ToString() + "1";
				AssetLoader.ReserveBundle(bundleName);
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			if(monsterData.mMountResName != string.Empty)
			{
				bundleName = "Mount" + monsterData.mMountResName;
				assetName = "Mount" + monsterData.mMountResName + Defines.AvatarPart.Idle.ToString();
				AssetLoader.ReserveBundle(bundleName);
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			if(monsterData.mWeaponResName != string.Empty)
			{
				bundleName = "Weapon" + monsterData.mWeaponResName;
				assetName = "Weapon" + monsterData.mWeaponResName + Defines.AvatarPart.Idle.ToString();
				AssetLoader.ReserveBundle(bundleName);
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
			//other asset
			if(monsterData.mMonsterResName != string.Empty)
			{
				bundleName = "Monster" + monsterData.mMonsterResName;
				assetName = "Monster" + monsterData.mMonsterResName + Defines.AvatarPart.Idle.ToString();
				AssetLoader.ReserveBundle(bundleName);
				AssetLoader.ReserveAsset(assetName, typeof(GameObject));
			}
		}
	}
	
	/// <summary>
	/// Returns null when both ids are InvalidIDUInt16, when anim is neither Idle nor Attack, when part is
	/// not an attack part for Attack, or when loading fails. For Idle, part is ignored.
	/// </summary>
	public static GameObject CharacterAssetInstantiate(ushort character, ushort characterLevel, ushort costumeCharacter, Defines.AvatarAnim anim = Defines.AvatarAnim.Idle, Defines.AvatarPart part = Defines.AvatarPart.Idle)
	{
		// Both names start empty so the check below can tell when no branch produced a name.
		string bundleName = string.Empty, assetName = string.Empty;
		if(costumeCharacter != Defines.InvalidIDUInt16)
		{
			DataStructure.CostumeData costumeData = CostumeDataManager.GetData(costumeCharacter);
			bundleName = "Char" + costumeData.mResourceName;
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.Idle.ToString() + "1";
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				// Only the requested part is built on each call, so assembling all five attack
				// parts takes five calls.
				if(part == Defines.AvatarPart.BodyAttack)
				{
					assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.BodyAttack.ToString() + "1";
				}
				else if(part == Defines.AvatarPart.ArmAttack)
				{
					assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.ArmAttack.ToString() + "1";
				}
				else if(part == Defines.AvatarPart.HelmetAttack)
				{
					assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.HelmetAttack.ToString() + "1";
				}
				else if(part == Defines.AvatarPart.FaceAttack)
				{
					assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.FaceAttack.ToString() + "1";
				}
				else if(part == Defines.AvatarPart.FaceInjury)
				{
					assetName = "Char" + costumeData.mResourceName + Defines.AvatarPart.FaceInjury.ToString() + "1";
				}
			}
		}
		else if(character != Defines.InvalidIDUInt16)
		{
			DataStructure.CharacterData charData = CharacterDataManager.GetData(character);
			DataStructure.CharacterAvatarData charAvatarData = CharacterDataManager.GetAvatarData(character, characterLevel);
			bundleName = "Char" + charData.mResourceName;
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Char" + charData.mResourceName + Defines.AvatarPart.Idle.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.Idle];
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				if(part == Defines.AvatarPart.BodyAttack)
				{
					assetName = "Char" + charData.mResourceName + Defines.AvatarPart.BodyAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.BodyAttack];
				}
				else if(part == Defines.AvatarPart.ArmAttack)
				{
					assetName = "Char" + charData.mResourceName + Defines.AvatarPart.ArmAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.ArmAttack];
				}
				else if(part == Defines.AvatarPart.HelmetAttack)
				{
					assetName = "Char" + charData.mResourceName + Defines.AvatarPart.HelmetAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.HelmetAttack];
				}
				else if(part == Defines.AvatarPart.FaceAttack)
				{
					assetName = "Char" + charData.mResourceName + Defines.AvatarPart.FaceAttack.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.FaceAttack];
				}
				else if(part == Defines.AvatarPart.FaceInjury)
				{
					assetName = "Char" + charData.mResourceName + Defines.AvatarPart.FaceInjury.ToString() + charAvatarData.mAvatarNames[(int)Defines.AvatarPart.FaceAttack];
				}
			}
		}
		if(bundleName != string.Empty && assetName != string.Empty)
		{
			UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
			if(prefab != null)
			{
				// Each call makes a new instance; the cast yields null if the loaded asset is not
				// a GameObject.
				return UnityEngine.Object.Instantiate(prefab) as GameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Builds the same names as MountAssetLoad and returns a new instance, or null when both ids
	/// are InvalidIDUInt16, the anim is neither Idle nor Attack, or the load fails.
	/// </summary>
	public static GameObject MountAssetInstantiate(ushort mount, ushort costumeMount, Defines.AvatarAnim anim = Defines.AvatarAnim.Idle)
	{
		string bundleName = string.Empty, assetName = string.Empty;
		if(costumeMount != Defines.InvalidIDUInt16)
		{
			DataStructure.CostumeData costumeData = CostumeDataManager.GetData(costumeMount);
			bundleName = "Mount" + costumeData.mResourceName;
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Mount" + costumeData.mResourceName + Defines.AvatarAnim.Idle.ToString();
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Mount" + costumeData.mResourceName + Defines.AvatarAnim.Attack.ToString();
			}
		}
		else if(mount != Defines.InvalidIDUInt16)
		{
			DataStructure.MountData mountData = MountDataManager.GetData(mount);
			bundleName = "Mount" + mountData.mResourceName;
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Mount" + mountData.mResourceName + Defines.AvatarAnim.Idle.ToString();
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Mount" + mountData.mResourceName + Defines.AvatarAnim.Attack.ToString();
			}
		}
		if(bundleName != string.Empty && assetName != string.Empty)
		{
			UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
			if(prefab != null)
			{
				return UnityEngine.Object.Instantiate(prefab) as GameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Builds names as WeaponAssetLoad does, except that a base weapon with an anim other than Idle
	/// or Attack gets no prefab name here and the method returns null.
	/// </summary>
	public static GameObject WeaponAssetInstantiate(ushort weapon, ushort costumeWeapon, Defines.AvatarAnim anim = Defines.AvatarAnim.Idle)
	{
		string bundleName = string.Empty, assetName = string.Empty;
		if(costumeWeapon != Defines.InvalidIDUInt16)
		{
			DataStructure.CostumeData costumeData = CostumeDataManager.GetData(costumeWeapon);
			bundleName = "Weapon" + costumeData.mResourceName;
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Weapon" + costumeData.mResourceName + Defines.AvatarAnim.Idle.ToString();
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Weapon" + costumeData.mResourceName + Defines.AvatarAnim.Attack.ToString();
			}
		}
		else if(weapon != Defines.InvalidIDUInt16)
		{
			DataStructure.WeaponData weaponData = WeaponDataManager.GetData(weapon);
			bundleName = "Weapon" + weaponData.mResourceName;
			if(anim == Defines.AvatarAnim.Idle)
			{
				assetName = "Weapon" + weaponData.mResourceName + Defines.AvatarAnim.Idle.ToString();
			}
			else if(anim == Defines.AvatarAnim.Attack)
			{
				assetName = "Weapon" + weaponData.mResourceName + Defines.AvatarAnim.Attack.ToString();
			}
		}
		if(bundleName != string.Empty && assetName != string.Empty)
		{
			UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
			if(prefab != null)
			{
				return UnityEngine.Object.Instantiate(prefab) as GameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns a new pet instance, or null for InvalidIDUInt16 or a failed load.
	/// </summary>
	public static GameObject PetAssetInstantiate(ushort pet)
	{
		if(pet != Defines.InvalidIDUInt16)
		{
			string bundleName, assetName;
			DataStructure.PetData petData = PetDataManager.GetData(pet);
			bundleName = "Pet" + petData.mResourceName;
			assetName = "Pet" + petData.mResourceName;
			UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
			if(prefab != null)
			{
				return UnityEngine.Object.Instantiate(prefab) as GameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns one object per resource that loaded, in the order character, mount, weapon, monster.
	/// Missing or failed parts are skipped, so positions in the array are not fixed. An InvalidIDUInt16
	/// monster gives an empty array.
	/// </summary>
	public static GameObject[] MonsterAssetInstantiate(ushort monster)
	{
		// Names match those registered by MonsterAssetLoad; each successful load appends one
		// instance.
		List<GameObject> goList = new List<GameObject>();
		if(monster != Defines.InvalidIDUInt16)
		{
			string bundleName, assetName;
			DataStructure.MonsterData monsterData = MonsterDataManager.GetData(monster);
			if(monsterData.mCharacterResName != string.Empty)
			{
				bundleName = "Char" + monsterData.mCharacterResName;
				assetName = "Char" + monsterData.mCharacterResName + Defines.AvatarPart.Idle.ToString() + "1";
				UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
				if(prefab != null)
				{
					goList.Add(UnityEngine.Object.Instantiate(prefab) as GameObject);
				}
			}
			if(monsterData.mMountResName != string.Empty)
			{
				bundleName = "Mount" + monsterData.mMountResName;
				assetName = "Mount" + monsterData.mMountResName + Defines.AvatarPart.Idle.ToString();
				UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
				if(prefab != null)
				{
					goList.Add(UnityEngine.Object.Instantiate(prefab) as GameObject);
				}
			}
			if(monsterData.mWeaponResName != string.Empty)
			{
				bundleName = "Weapon" + monsterData.mWeaponResName;
				assetName = "Weapon" + monsterData.mWeaponResName + Defines.AvatarPart.Idle.ToString();
				UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
				if(prefab != null)
				{
					goList.Add(UnityEngine.Object.Instantiate(prefab) as GameObject);
				}
			}
			//other asset
			if(monsterData.mMonsterResName != string.Empty)
			{
				bundleName = "Monster" + monsterData.mMonsterResName;
				assetName = "Monster" + monsterData.mMonsterResName + Defines.AvatarPart.Idle.ToString();
				UnityEngine.Object prefab = AssetLoader.Load(bundleName, assetName);
				if(prefab != null)
				{
					goList.Add(UnityEngine.Object.Instantiate(prefab) as GameObject);
				}
			}
		}
		return goList.ToArray();
	}
	
	/// <summary>
	/// Zero means the item never expires. Otherwise the time is compared with the real time
	/// reported by the Forward server proxy, so both values must use the same units; a time equal
	/// to the server time does not count as expired yet.
	/// </summary>
	public static bool HasExpired(long expiredTime)
	{
		if(expiredTime == 0)
		{
			return false;
		}
		long serverRealTime = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward).GetServerRealTime();
		return expiredTime < serverRealTime;
	}
	
	/// <summary>
	/// Shows days and hours for one day or more, and hours and minutes otherwise; smaller units are
	/// dropped, so 1 day, 5 hours and 30 minutes shows 1 and 5, and 45 seconds shows 0 and 0.
	/// </summary>
	public static string GetTimeSpanString(System.TimeSpan ts)
	{
		if(ts.Days > 0)
		{
			return string.Format("{0}天 {1}小时", ts.Days, ts.Hours);
		}
		else
		{
			return string.Format("{0}小时{1}分钟", ts.Hours, ts.Minutes);
		}
	}
	
	/// <summary>
	/// Maps the three sale periods to display text; any other value gives an empty string.
	/// </summary>
	public static string GetPeroidTypeString(ushort peroidType)
	{
		if(peroidType == (ushort)SaleDataManager.PeroidType.Forever)
		{
			return "永久";
		}
		else if(peroidType == (ushort)SaleDataManager.PeroidType.SevenDay)
		{
			return "7 天";
		}
		else if(peroidType == (ushort)SaleDataManager.PeroidType.ThirtyDay)
		{
			return "30 天";
		}
		else
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Picks the icon variant for the level. The level is first capped at the character's max
	/// level, and avatarIndex then counts the avatar entries whose mMaxLevel is below it: with
	/// entries ending at 10, 20 and 30, level 15 exceeds one and gives suffix 2. A null list gives
	/// suffix 1. The atlas is reloaded from Resources on every call.
	/// </summary>
	public static void SetAccountAvatarIcon(UISprite avatar, ushort characterKind, ushort level = 1)
	{
		avatar.atlas = Resources.Load("Atlases/Icon2Atlas", typeof(UIAtlas)) as UIAtlas;
		DataStructure.CharacterData characterData = CharacterDataManager.GetData(characterKind);
		level = (ushort)Mathf.Min(level, (int)characterData.mMaxLevel);
		short avatarIndex = 0;
		List<DataStructure.CharacterAvatarData> avatarDataList = CharacterDataManager.GetAvatarDataOfKind(characterKind);
		if(avatarDataList != null)
		{
			for(int i = 0; i < avatarDataList.Count; ++i)
			{
				if(level > avatarDataList[i].mMaxLevel)
				{
					avatarIndex++;
				}
			}
		}
		avatar.spriteName = "Icon_Char_" + characterData.mResourceName + "_" + (avatarIndex+1).ToString();
	}
    
	public static void SetIconSpriteName(UISprite icon, string spriteName)
	{
		// Character and boss icon names select the second icon atlas, and every other name uses
		// the default one; the atlas is loaded on each call.
		if(spriteName.Contains("Icon_Char_") ||
		   spriteName.Contains("Icon_Boss_"))
		{
			icon.atlas = Resources.Load("Atlases/Icon2Atlas", typeof(UIAtlas)) as UIAtlas;
		}
		else
		{
			icon.atlas = Resources.Load("Atlases/IconAtlas", typeof(UIAtlas)) as UIAtlas;
		}
		icon.spriteName = spriteName;
	}
}
