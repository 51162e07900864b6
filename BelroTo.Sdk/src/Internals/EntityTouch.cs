
/*
 * Data carried by entity touch reports. A found touch records position, normal, impulse,
 * separation and a First flag. A lost touch records a Last flag. Each item names the entity, body,
 * shape and body instance involved.
 */
namespace BelroTo.Sdk.Internals
{
	public struct EntityTouchFoundData
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector3 Impulse;
		public float Separation;
		public bool First;
	}
	
	public struct EntityTouchItem
	{
		public Entity Entity;
		public Body Body;
		public Shape Shape;
		public EntityBodyId EntityBodyInstance;
	}
	
	public struct EntityTouchLostData
	{
		public bool Last;
	}
}
