using UnityEngine;

/// <summary>
/// The player's avatar beside the store and upgrade lists. After Reset it shows the equipped
/// character, mount, weapon, pet and costumes; a Set* call swaps in the item being browsed. The
/// part whose list is open is highlighted. Hit points and attack are those of the equipped set.
/// </summary>
public class AvatarPanel : MonoBehaviour
{
    public UILabel CharacterName;
    public UILabel CharacterLevel;
    public UILabel MountName;
    public UILabel WeaponName;
    public UILabel PetName;
    public GameObject CharacterHighlight;
    public GameObject MountHighlight;
    public GameObject WeaponHighlight;
    public GameObject PetHighlight;
    public GameObject Lock;
    public UILabel HitPoint;
    public UILabel AttackPower;

    private bool mLoaded = false;
    private bool mAttributeDirty = true;
    private bool mLocked;
    private ushort mCharacter;
    private ushort mCharacterLevel;
    private ushort mMount;
    private ushort mWeapon;
    private ushort mPet;
    private ushort mCostumeCharacter;
    private ushort mCostumeMount;
    private ushort mCostumeWeapon;

    void Start()
    {
        Load();
    }

    // Recomputed at most once a frame, and only while the panel is shown.
    void Update()
    {
        if (mAttributeDirty)
        {
            RefreshAttributes();
        }
    }

    public void Show()
    {
        Load();
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Drops every preview and the locked mark and shows the equipped set again. The highlight is
    /// kept, because the list that is open does not change.
    /// </summary>
    public void Reset()
    {
        DataStructure.Account.PlayerInfo info = LocalUser.Instance.GetAccount().mPlayerInfo;
        mCharacter = info.mCharacter;
        mCharacterLevel = LocalUser.Instance.GetCharacterLevel(info.mCharacter);
        mMount = info.mMount;
        mWeapon = info.mWeapon;
        mPet = info.mPet;
        // A hidden costume is shown as none, as LocalUser.ToAccountGeneralInfo sends it.
        mCostumeCharacter = (info.mCostumeCharacterHidden != 0) ? (ushort)0 : info.mCostumeCharacter;
        mCostumeMount = (info.mCostumeMountHidden != 0) ? (ushort)0 : info.mCostumeMount;
        mCostumeWeapon = (info.mCostumeWeaponHidden != 0) ? (ushort)0 : info.mCostumeWeapon;
        mLocked = false;
        mLoaded = true;
        mAttributeDirty = true;
        Refresh();
    }

    public void CancelHighlight()
    {
        Highlight(null);
    }

    public void HighlightCharacter()
    {
        Highlight(CharacterHighlight);
    }

    public void HighlightMount()
    {
        Highlight(MountHighlight);
    }

    public void HighlightWeapon()
    {
        Highlight(WeaponHighlight);
    }

    public void HighlightPet()
    {
        Highlight(PetHighlight);
    }

    public void SetAttributeDirty()
    {
        mAttributeDirty = true;
    }

    public void SetCharacter(ushort kind, ushort level)
    {
        Load();
        mCharacter = kind;
        mCharacterLevel = level;
        Refresh();
    }

    // Shows the character as it looks at another level, e.g. an avatar tier not yet unlocked.
    public void SetCharacterLevel(ushort level)
    {
        Load();
        mCharacterLevel = level;
        Refresh();
    }

    public void SetLocked(bool locked)
    {
        Load();
        mLocked = locked;
        Refresh();
    }

    // The store calls this again after a mount's level-up, so the figures are recomputed.
    public void SetMount(ushort kind)
    {
        Load();
        mMount = kind;
        mAttributeDirty = true;
        Refresh();
    }

    public void SetWeapon(ushort kind)
    {
        Load();
        mWeapon = kind;
        Refresh();
    }

    // Kind 0 shows no pet.
    public void SetPet(ushort kind)
    {
        Load();
        mPet = kind;
        Refresh();
    }

    // Kind 0 takes the costume off; a hidden costume is not shown.
    public void SetCostumeCharacter(ushort kind, bool hidden)
    {
        Load();
        mCostumeCharacter = hidden ? (ushort)0 : kind;
        Refresh();
    }

    public void SetCostumeMount(ushort kind, bool hidden)
    {
        Load();
        mCostumeMount = hidden ? (ushort)0 : kind;
        Refresh();
    }

    public void SetCostumeWeapon(ushort kind, bool hidden)
    {
        Load();
        mCostumeWeapon = hidden ? (ushort)0 : kind;
        Refresh();
    }

    // The store can show or preview before this Start runs; the equipped set is read only the
    // first time, so such a preview is not overwritten.
    private void Load()
    {
        if (!mLoaded)
        {
            Reset();
        }
    }

    private void Highlight(GameObject part)
    {
        CharacterHighlight.SetActive(part == CharacterHighlight);
        MountHighlight.SetActive(part == MountHighlight);
        WeaponHighlight.SetActive(part == WeaponHighlight);
        PetHighlight.SetActive(part == PetHighlight);
    }

    private void Refresh()
    {
        DataStructure.CharacterData character = CharacterDataManager.GetData(mCharacter);
        DataStructure.MountData mount = MountDataManager.GetData(mMount);
        DataStructure.WeaponData weapon = WeaponDataManager.GetData(mWeapon);
        DataStructure.PetData pet = PetDataManager.GetData(mPet);

        CharacterName.text = PartText((character != null) ? character.mName : null, mCostumeCharacter);
        CharacterLevel.text = "Lv." + mCharacterLevel;
        MountName.text = PartText((mount != null) ? mount.mName : null, mCostumeMount);
        WeaponName.text = PartText((weapon != null) ? weapon.mName : null, mCostumeWeapon);
        PetName.text = (pet != null) ? pet.mName : string.Empty;
        Lock.SetActive(mLocked);
    }

    // A costume is worn over its part, so its name follows the part's own: "name(costume)".
    private static string PartText(string name, ushort costume)
    {
        string text = (name != null) ? name : string.Empty;
        DataStructure.CostumeData costumeData = CostumeDataManager.GetData(costume);
        if (costumeData != null)
        {
            text += "(" + costumeData.mName + ")";
        }
        return text;
    }

    // Same figures as the player's own profile: the equipped set, hidden costumes included.
    private void RefreshAttributes()
    {
        mAttributeDirty = false;

        DataStructure.Account.PlayerInfo info = LocalUser.Instance.GetAccount().mPlayerInfo;
        int minAttack, maxAttack, hp;
        GameUtility.CalcBasicsAttributes(info.mCharacter, info.mMount, info.mWeapon, info.mCostumeCharacter, info.mCostumeMount, info.mCostumeWeapon, info.mPet, out minAttack, out maxAttack, out hp);
        HitPoint.text = hp.ToString();
        AttackPower.text = minAttack + "~" + maxAttack;
    }
}
