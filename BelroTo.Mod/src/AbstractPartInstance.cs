/*
 * Part instances place a part's models on an agent and remove them again. The non-generic base
 * lets instances of different types be handled together. The generic one keeps the source part and
 * which of its Styles to use.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal abstract class AbstractPartInstance
	{
		public abstract bool Tintable { get; }
		public abstract void Spawn(Agent agent);
		public abstract void Despawn(Agent agent);
		public abstract void SetColor(Agent agent, uint color);

		public abstract void SetPhysics(Agent agent, bool passive, PhysicsObjectFlags objectFlag = PhysicsObjectFlags.Static);
		public abstract bool HasBody(EntityBodyId bodyId);
	}

	internal abstract class AbstractPartInstance<TBasePart> : AbstractPartInstance
		where TBasePart : AbstractItemPart
	{
		public TBasePart BasePart;

		public bool Spawned;

		public int StyleId;

		public AbstractPartInstance(TBasePart parent, int styleId)
		{
			BasePart = parent;
			StyleId = styleId;
			Spawned = false;
		}
	}
}
