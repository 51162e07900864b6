/*
 * Lower body clothing spawns up to three models on an agent. It chooses them from the mail, padded
 * and body clothing the agent's inventory holds, and records their ids so Despawn and SetColor can
 * reach them. When the agent has a body morph, each model is reshaped by it. Despawn removes only
 * the ids that were set and resets them to Invalid.
 */
using System;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal class BodyLowerClothingPartInstance : AbstractPartInstance<BodyLowerClothingPart>
	{
		public EntityModelId MainModelId;
		public EntityModelId NeckCutoutModelId;
		public EntityModelId SleeveCutoutModelId;

		public BodyLowerClothingPartInstance(BodyLowerClothingPart parent, int styleId)
			: base(parent, styleId)
		{
			MainModelId = NeckCutoutModelId = SleeveCutoutModelId = EntityModelId.Invalid;
		}

		public override bool Tintable
		{
			get { return BasePart.Styles[StyleId].Tintable; }
		}

		public override bool HasBody(EntityBodyId bodyId)
		{
			return false;
		}

		public override void Spawn(Agent agent)
		{
			// On a dedicated server nothing is spawned, and every id stays Invalid.
			if (Game.IsDedicatedServer)
				return;

			var agentItems = AgentExtension.Get<HumanAgentData>(agent).Inventory;

			var maille = agentItems.GetArmorPart<SimpleArmorItem>(ArmorSlot.BodyClothing, ItemPartEnum.BodyClothing);

			// With no padded or mail armor and no body clothing item, only the full model is added
			// and Spawn ends.
			if (!agentItems.Armor.ContainsKey(ArmorSlot.BodyPadded) && !agentItems.Armor.ContainsKey(ArmorSlot.BodyMail) && maille == null)
			{
				Model baseModel = BasePart.GetModel(StyleId, 100, 100);

				if (AgentExtension.Get<HumanAgentData>(agent).BodyMorph != null)
				{
					baseModel = AgentExtension.Get<HumanAgentData>(agent).BodyMorph == null ? baseModel : AgentExtension.Get<HumanAgentData>(agent).BodyMorph.GetBodyMorphModel(baseModel);
				}
				MainModelId = agent.Entity.AddAnimatedModelInstance(baseModel);
				return;
			}

			// Reached only when some body armor is worn. Without padded or mail armor, that armor
			// must be the body clothing item, so the neck cutout is added. A missing neck cutout
			// model ends Spawn before the sleeve checks.
			if (!agentItems.Armor.ContainsKey(ArmorSlot.BodyPadded) && !agentItems.Armor.ContainsKey(ArmorSlot.BodyMail))
			{
				Model neckCutoutModel = BasePart.GetNeckCutoutModel(StyleId, 100, 100);

				if (neckCutoutModel == null)
					return;

				if (AgentExtension.Get<HumanAgentData>(agent).BodyMorph != null)
				{
					neckCutoutModel = AgentExtension.Get<HumanAgentData>(agent).BodyMorph.GetBodyMorphModel(neckCutoutModel);
				}
				NeckCutoutModelId = agent.Entity.AddAnimatedModelInstance(neckCutoutModel);
			}
			// In the checks below, an absent sleeve part counts as short sleeves.
			var maille_armor = agentItems.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyMail, ItemPartEnum.BodyMailSleeveCutout);
			var padded_armor = agentItems.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyPadded, ItemPartEnum.BodyPaddedSleeveCutout);

			// This block and the next one exclude each other on the body clothing's sleeves.
			// Together they add the sleeve cutout exactly when neither the mail nor the padded
			// sleeve part is present with long sleeves. Example: long-sleeved body clothing with
			// short mail sleeves and no padded armor skips this block and is handled by the next
			// one.
			if (maille_armor == null || maille_armor.ShortSleeves)
			{
				if (padded_armor == null || padded_armor.ShortSleeves)
				{
					if (maille == null || maille.ShortSleeves)
					{
						Model sleeveCutoutModel = BasePart.GetSleevesCutoutModel(StyleId, 100, 100);

						if (sleeveCutoutModel == null)
							return;

						if (AgentExtension.Get<HumanAgentData>(agent).BodyMorph != null)
						{
							sleeveCutoutModel = AgentExtension.Get<HumanAgentData>(agent).BodyMorph.GetBodyMorphModel(sleeveCutoutModel);
						}
						SleeveCutoutModelId = agent.Entity.AddAnimatedModelInstance(sleeveCutoutModel);
					}
				}
			}

			if (maille != null && !maille.ShortSleeves)
			{
				if ((padded_armor != null && padded_armor.ShortSleeves && (maille_armor == null || maille_armor.ShortSleeves)) || ((padded_armor == null || padded_armor.ShortSleeves) && (maille_armor == null || maille_armor.ShortSleeves)))
				{
					Model sleeveCutoutModel = BasePart.GetSleevesCutoutModel(StyleId, 100, 100);

					if (sleeveCutoutModel == null)
						return;

					if (AgentExtension.Get<HumanAgentData>(agent).BodyMorph != null)
					{
						sleeveCutoutModel = AgentExtension.Get<HumanAgentData>(agent).BodyMorph.GetBodyMorphModel(sleeveCutoutModel);
					}
					SleeveCutoutModelId = agent.Entity.AddAnimatedModelInstance(sleeveCutoutModel);
				}
			}
		}

		public override void Despawn(Agent agent)
		{
			// Each id is removed only if it is set and is then reset, so a second Despawn does
			// nothing.
			if (MainModelId != EntityModelId.Invalid)
			{
				agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(MainModelId));
				MainModelId = EntityModelId.Invalid;
			}

			if (NeckCutoutModelId != EntityModelId.Invalid)
			{
				agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(NeckCutoutModelId));
				NeckCutoutModelId = EntityModelId.Invalid;
			}

			if (SleeveCutoutModelId != EntityModelId.Invalid)
			{
				agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(SleeveCutoutModelId));
				SleeveCutoutModelId = EntityModelId.Invalid;
			}
		}

		public override void SetColor(Agent agent, uint color)
		{
			Helper.SetAttachmentColor(agent, MainModelId, color);
			Helper.SetAttachmentColor(agent, NeckCutoutModelId, color);
			Helper.SetAttachmentColor(agent, SleeveCutoutModelId, color);
		}

		public override void SetPhysics(Agent agent, bool passive, PhysicsObjectFlags objectFlags = PhysicsObjectFlags.Static)
		{
			throw new NotImplementedException();
		}

	}
}
