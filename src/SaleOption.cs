/*
 * Shows one sale choice as a row with its period and price, and keeps the sale entry so the detail
 * panel can read it back when the row's toggle is clicked. Initialize picks the currency in the
 * same order as the panel, with coin first, then ingot, pet ticket and boss ticket.
 */
using UnityEngine;

public class SaleOption : MonoBehaviour
{
    public UIToggle Toggle;
    public UILabel Length;
    public UISprite Currency;
    public UISprite CurrencyIcon;
    public UISprite CurrencyMask;
    public UILabel Price;

    private DataStructure.SaleData mData;

    public void Initialize(DataStructure.SaleData data)
    {
        Length.text = GameUtility.GetPeroidTypeString(data.mPeroidType);
        if (data.mCoin > 0)
        {
            // Coin and ingot prices are formatted with group separators, while ticket prices are
            // shown next to the player's current amount.
            Price.text = data.mCoin.ToString("N0");
            Currency.spriteName = "UIPrice_Coin";
            CurrencyIcon.gameObject.SetActive(false);
            CurrencyMask.gameObject.SetActive(false);
        }
        else if (data.mIngot > 0)
        {
            Price.text = data.mIngot.ToString("N0");
            Currency.spriteName = "UIPrice_Ingot";
            CurrencyIcon.gameObject.SetActive(false);
            CurrencyMask.gameObject.SetActive(false);
        }
        else if (data.mPetTicket > 0)
        {
            Price.text = data.mPetTicket.ToString() + " / " + LocalUser.Instance.GetAccount().mPlayerInfo.mHuntPoint.ToString();
            Currency.spriteName = "UIPrice_HuntPoint";
            CurrencyIcon.gameObject.SetActive(false);
            CurrencyMask.gameObject.SetActive(false);
        }
        else if (data.mBossTicket > 0)
        {
            ushort bossTicket;
            // When no entry exists for the boss, TryGetValue leaves the player's count at its
            // default of 0.
            LocalUser.Instance.GetBossTicket().TryGetValue(data.mBossKind, out bossTicket);
            Price.text = data.mBossTicket.ToString() + " / " + bossTicket.ToString();
            Currency.spriteName = "UIPrice_BossTicket";

            DataStructure.LevelsData levelData = LevelsDataManager.GetData(data.mBossKind);
            GameUtility.SetIconSpriteName(CurrencyIcon, "Icon_Boss_" + levelData.mResourceName);
            CurrencyIcon.gameObject.SetActive(true);
            CurrencyMask.gameObject.SetActive(true);
        }

        mData = data;
    }

    public DataStructure.SaleData GetSaleData()
    {
        return mData;
    }
}
