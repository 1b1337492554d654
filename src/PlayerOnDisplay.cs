/*
 * Displays one leaderboard card. Leaderboard calls Initialize and SetOrder just after creating the
 * card. The portrait and labels are built only on the first Show, which UpdateOcclusion calls when
 * the card scrolls into view. A click opens the account details in district or friend mode,
 * depending on the view the card was made for.
 */
using UnityEngine;

public class PlayerOnDisplay : MonoBehaviour
{
    public UILabel Order;
    public UILabel Level;
    public UILabel Name;
    public UILabel Points;
    public UISprite Avatar;
    public Transform PortraitRoot;

    private DataStructure.AccountGeneralInfo mAccountInfo;
    private bool mVisualized = false;
    private Leaderboard.DisplayType mType;

    /// <summary>
    /// A 1-based rank set by Leaderboard. RefreshGeneralInfo reads it, so SetOrder must run before
    /// the first Show.
    /// </summary>
    private int mOrder;

    public void Initialize(DataStructure.AccountGeneralInfo account, Leaderboard.DisplayType type)
    {
        mAccountInfo = account;
        mType = type;
    }

    public void SetOrder(int order)
    {
        mOrder = order;
    }

    public void Show()
    {
        // Show does nothing on an already active card, and mVisualized makes Visualize run at most
        // once.
        if (!gameObject.activeSelf)
        {
            if (!mVisualized)
            {
                Visualize();
            }

            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    public void RefreshGeneralInfo()
    {
        Name.text = mAccountInfo.mName;
        Level.text = "Lv." + mAccountInfo.mLevel.ToString();
        Points.text = mAccountInfo.mPoints.ToString();
        Order.text = mOrder.ToString();
        GameUtility.SetAccountAvatarIcon(Avatar, mAccountInfo.mCharacter, mAccountInfo.mCharacterLevel);
    }

    public void OnClicked()
    {
        if (mType == Leaderboard.DisplayType.District)
        {
            AccountDetails.ShowAsDistrictMember(mAccountInfo);
        }
        else
        {
            AccountDetails.ShowAsFriend(mAccountInfo);
        }
    }

    private void Visualize()
    {
        mVisualized = true;

        // Each asset is checked for null and skipped if missing, and whichever exist are parented
        // under PortraitRoot.
        GameObject character = GameUtility.CharacterAssetInstantiate(mAccountInfo.mCharacter, mAccountInfo.mCharacterLevel, mAccountInfo.mCostumeCharacter, Defines.AvatarAnim.Idle, Defines.AvatarPart.Idle);
        GameObject mount = GameUtility.MountAssetInstantiate(mAccountInfo.mMount, mAccountInfo.mCostumeMount, Defines.AvatarAnim.Idle);
        GameObject weapon = GameUtility.WeaponAssetInstantiate(mAccountInfo.mWeapon, mAccountInfo.mCostumeWeapon, Defines.AvatarAnim.Idle);
        GameObject pet = GameUtility.PetAssetInstantiate(mAccountInfo.mPet);

        if (character != null) GameUtility.SetParent(character.transform, PortraitRoot);
        if (mount != null) GameUtility.SetParent(mount.transform, PortraitRoot);
        if (weapon != null) GameUtility.SetParent(weapon.transform, PortraitRoot);
        if (pet != null) GameUtility.SetParent(pet.transform, PortraitRoot);

        RefreshGeneralInfo();
    }
}
