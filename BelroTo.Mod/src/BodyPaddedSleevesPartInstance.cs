/*
 * Padded sleeves pick their model from the agent's mail sleeve part. They show the full sleeves
 * when no mail sleeves are worn, and otherwise only a cutout or nothing. Model ids are kept so
 * Despawn and SetColor can reach them.
 */
using System;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod{
	internal class BodyPaddedSleevesPartInstance : AbstractPartInstance<ArmorSleevesWithCutoutPart>
	{
		public EntityModelId MainModelId;
		public EntityModelId CutoutModelId;


		public BodyPaddedSleevesPartInstance(ArmorSleevesWithCutoutPart parent, int styleId)
			: base(parent, styleId)
		{
			MainModelId = CutoutModelId = EntityModelId.Invalid;
		}

		public override bool Tintable
		{
			get { return BasePart.Styles[StyleId].Tintable; }
		}

		public override void Spawn(Agent agent)
		{
			// Nothing spawns on a dedicated server.
			if (Game.IsDedicatedServer)
				return;
			SimpleItemPart maille = AgentExtension.Get<HumanAgentData>(agent).Inventory.GetArmorPart<SimpleItemPart>(ArmorSlot.BodyMail, ItemPartEnum.BodyMailSleeveCutout);

			// Only this path sets Spawned, while Despawn clears it whichever models were added.
			if (maille == null)
			{
				MainModelId = agent.Entity.AddAnimatedModelInstance(BasePart.GetModel(StyleId, 100, 100));
				Spawned = true;
				return;
			}

			// With mail sleeves worn, the cutout is added only when the mail sleeves are short and
			// these padded sleeves are long. In every other case nothing is spawned.
			if (maille.ShortSleeves && !BasePart.ShortSleeves)
			{
				CutoutModelId = agent.Entity.AddAnimatedModelInstance(BasePart.GetCutoutModel(StyleId, 100, 100));
			}
		}

		public override void Despawn(Agent agent)
		{
			if (MainModelId != EntityModelId.Invalid)
			{
				agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(MainModelId));
				MainModelId = EntityModelId.Invalid;
			}

			if (CutoutModelId != EntityModelId.Invalid)
			{
				agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(CutoutModelId));
				CutoutModelId = EntityModelId.Invalid;
			}

			Spawned = false;
		}

		public override void SetColor(Agent agent, uint color)
		{
			Helper.SetAttachmentColor(agent, MainModelId, color);
			Helper.SetAttachmentColor(agent, CutoutModelId, color);
		}

		public override void SetPhysics(Agent agent, bool passive, PhysicsObjectFlags objectFlags = PhysicsObjectFlags.Static)
		{
			throw new NotImplementedException();
		}

		public override bool HasBody(EntityBodyId bodyId)
		{
			return false;
		}
	}
}
