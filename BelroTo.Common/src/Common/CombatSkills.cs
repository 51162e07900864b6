namespace BelroTo.Common.Common {
	//Do not changed order, linked to CpuScore in SessionData.
	public enum CombatSkills {
		/// <summary>
		/// The values index the CpuScore data, as the comment above says.
		/// </summary>
		Melee = 0,
		Ranged = 1,
		Armor = 2,
		Athletics,
		Combat,
		Powerstrike,
		Recover,
		Reflexes,
		Archery = Ranged,
		Armoring = Armor,
		Mele = Melee,
		MeleeCombat = Melee,
		RangedCombat = Ranged,
	}
}
