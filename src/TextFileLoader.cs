/*
 * Bridges the remote data check to the table managers. When RemoteData raises OnDataReady, every
 * data table name is reserved with AssetLoader as a bundle plus a TextAsset of the same name, and
 * Prepare is started. Its completion callback raises this component's OnDataReady, which each
 * manager on the object hooks to Initialize. The managers' AssetLoader.Load(name, name) calls need
 * these same names.
 */
using UnityEngine;

public class TextFileLoader : MonoBehaviour
{
	public delegate void VoidDelegate();

	public event VoidDelegate OnDataReady;
    
	void Start()
    {
		// The subscription is made in Start, so loading waits until RemoteData reports its files
		// are in step.
		SingletonMonoBehavior<RemoteData>.Instance.OnDataReady += OnRemoteDataReady;
	}

	void OnRemoteDataReady()
	{
		// Each table needs both reservations, bundle then asset, under one name.
		AssetLoader.ReserveBundle("TextData");
		AssetLoader.ReserveAsset("TextData", typeof(TextAsset));
		AssetLoader.ReserveBundle("CharacterData");
		AssetLoader.ReserveAsset("CharacterData", typeof(TextAsset));
		AssetLoader.ReserveBundle("CharacterAvatarData");
		AssetLoader.ReserveAsset("CharacterAvatarData", typeof(TextAsset));
		AssetLoader.ReserveBundle("MountData");
		AssetLoader.ReserveAsset("MountData", typeof(TextAsset));
		AssetLoader.ReserveBundle("WeaponData");
		AssetLoader.ReserveAsset("WeaponData", typeof(TextAsset));
		AssetLoader.ReserveBundle("SceneData");
		AssetLoader.ReserveAsset("SceneData", typeof(TextAsset));
		AssetLoader.ReserveBundle("AttributeData");
		AssetLoader.ReserveAsset("AttributeData", typeof(TextAsset));
		AssetLoader.ReserveBundle("AccountLevelUpData");
		AssetLoader.ReserveAsset("AccountLevelUpData", typeof(TextAsset));
		AssetLoader.ReserveBundle("CharacterLevelUpData");
		AssetLoader.ReserveAsset("CharacterLevelUpData", typeof(TextAsset));
        AssetLoader.ReserveBundle("MountLevelUpData");
        AssetLoader.ReserveAsset("MountLevelUpData", typeof(TextAsset));
		AssetLoader.ReserveBundle("WeaponLevelUpData");
		AssetLoader.ReserveAsset("WeaponLevelUpData", typeof(TextAsset));
		AssetLoader.ReserveBundle("SkillLevelUpData");
		AssetLoader.ReserveAsset("SkillLevelUpData", typeof(TextAsset));
        AssetLoader.ReserveBundle("GoodsData");
        AssetLoader.ReserveAsset("GoodsData", typeof(TextAsset));
        AssetLoader.ReserveBundle("SkillData");
		AssetLoader.ReserveAsset("SkillData", typeof(TextAsset));
		AssetLoader.ReserveBundle("PetData");
		AssetLoader.ReserveAsset("PetData", typeof(TextAsset));
		AssetLoader.ReserveBundle("CostumeData");
		AssetLoader.ReserveAsset("CostumeData", typeof(TextAsset));
		AssetLoader.ReserveBundle("SaleData");
		AssetLoader.ReserveAsset("SaleData", typeof(TextAsset));
		AssetLoader.ReserveBundle("DistrictRewardData");
		AssetLoader.ReserveAsset("DistrictRewardData", typeof(TextAsset));
		AssetLoader.ReserveBundle("LevelsData");
		AssetLoader.ReserveAsset("LevelsData", typeof(TextAsset));
		AssetLoader.ReserveBundle("MonsterData");
		AssetLoader.ReserveAsset("MonsterData", typeof(TextAsset));
		// OnPreLoaded runs when the reserved items are ready.
		AssetLoader.Prepare(false, OnPreLoaded);
	}

	void OnPreLoaded(object o)
	{
		// The argument passed by AssetLoader is ignored; only the event is raised.
		if( OnDataReady!=null ) OnDataReady();
	}
}
