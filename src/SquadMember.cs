/*
 * Fills one squad row with a name, a level and icons for the arrow and combat item skill kinds.
 */
using UnityEngine;
using System;

public class SquadMember : MonoBehaviour
{
	public UILabel Index;
	public UILabel Name;
	public UILabel Level;
	public UISprite Arrow;
	public UISprite CombatItem;

	private UInt32 mAccountID;

	public void Initialize(UInt32 accountID, string name, UInt16 level, UInt16 arrow, UInt16 combatItem)
	{
		mAccountID = accountID;

		Name.text = name;
		Level.text = "Lv " + level.ToString();

		// Set arrow and combat item
		DataStructure.SkillData arrowSkillData = SkillDataManager.GetData(arrow);
		DataStructure.SkillData combatItemSkillData = SkillDataManager.GetData(combatItem);
		// When a kind has no skill data, the sprite name is cleared instead of built from a
		// resource name; the combat item follows the same rule.
		if (arrowSkillData != null)
		{
			Arrow.spriteName = "Icon_" + arrowSkillData.mResourceName;
		}
		else
		{
			Arrow.spriteName = string.Empty;
		}
		if (combatItemSkillData != null)
		{
			CombatItem.spriteName = "Icon_" + combatItemSkillData.mResourceName;
		}
		else
		{
			CombatItem.spriteName = string.Empty;
		}
	}
}
