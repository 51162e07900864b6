/*
 * Armor blueprints build an ArmorInstance, and after the base weight and encumbrance sums they
 * merge the per-area armor stats of every part into ArmorValues. CalculateItemStats must run
 * before ArmorValues is read.
 */
using System.Collections.Generic;

namespace BelroTo.Mod
{
	internal abstract class AbstractArmorBlueprint : AbstractItemBlueprint
	{
		public Dictionary<ArmorArea, ArmorStats> ArmorValues { get; set; }
		public abstract ArmorSlot Slot { get; }

		public override AbstractItemInstance CreateInstance()
		{
			return new ArmorInstance(this);
		}

		public override void CalculateItemStats()
		{
			base.CalculateItemStats();

			ArmorValues = new Dictionary<ArmorArea, ArmorStats>();
			foreach (var kvp in Parts)
			{
				// Every part is cast to IArmorItemPart, so a part without it throws
				// InvalidCastException.
				foreach (var kvp2 in ((IArmorItemPart)kvp.Value.Item1).ArmorValues)
				{
					ArmorStats existing = null;
					// An area found in two parts is combined with existing.Add.
					if (ArmorValues.TryGetValue(kvp2.Key, out existing))
						ArmorValues[kvp2.Key] = existing.Add(kvp2.Value);
					else
						ArmorValues[kvp2.Key] = kvp2.Value;
				}
			}
		}
	}
}
