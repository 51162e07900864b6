/*
 * Wraps one native engine entity behind a managed class: every property and method forwards to a
 * runtime-implemented extern, passing the inherited Ptr handle first. The entity holds four
 * indexed lists of model, body, decal and light instances. Each list is added to with an
 * id-returning Add call, read and changed by position, and mapped from id back to position through
 * a Find call. Particle emitters are added and removed by object reference instead of by index.
 * Render and touch notifications enter through private handlers that turn a View or a raw data
 * pointer into managed event calls.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Engine entity that groups renderable, physical and lighting instances under one transform.
	/// It exposes rigid-body controls and forwards native render and touch notifications as events.
	/// </summary>
	public class Entity : ScriptingObject
	{
		/// <summary>
		/// Signature for Rendered, which hands subscribers the entity that was drawn and the View
		/// it was drawn in.
		/// </summary>
		public delegate void RenderedEventHandler(Entity entity, View view);

		/// <summary>
		/// Raised by OnRender with this entity as the first argument.
		/// </summary>
		public event RenderedEventHandler Rendered;

		/// <summary>
		/// Signature for TouchFound: the two touching items plus the contact data decoded from the
		/// native record.
		/// </summary>
		public delegate void TouchFoundEventHandler(EntityTouchItem item1, EntityTouchItem item2, EntityTouchFoundData data);

		/// <summary>
		/// Raised by OnTouchFound after the native record has been decoded into managed values.
		/// </summary>
		public event TouchFoundEventHandler TouchFound;

		/// <summary>
		/// Signature for TouchLost, which has the same shape as TouchFound but carries
		/// EntityTouchLostData.
		/// </summary>
		public delegate void TouchLostEventHandler(EntityTouchItem item1, EntityTouchItem item2, EntityTouchLostData data);

		/// <summary>
		/// Raised by OnTouchLost after its native record has been decoded.
		/// </summary>
		public event TouchLostEventHandler TouchLost;

		/// <summary>
		/// Nothing in this class calls this handler. It receives a pointer to a native contact
		/// record and decodes it only when someone has subscribed, so an entity with no TouchFound
		/// handlers never reads the record.
		/// </summary>
		private void OnTouchFound(IntPtr dataPtr)
		{
			if (TouchFound != null)
			{
				// The extern fills all three out values from dataPtr; the locals are declared
				// inline and exist only for this one dispatch.
				INTL_ProcessTouchFound(dataPtr, out var item1, out var item2, out var data);
				TouchFound(item1, item2, data);
			}
		}

		/// <summary>
		/// Counterpart of OnTouchFound for contacts that have ended. It is also skipped entirely
		/// when TouchLost has no subscribers.
		/// </summary>
		private void OnTouchLost(IntPtr dataPtr)
		{
			if (TouchLost != null)
			{
				// Decodes the record into the two items and the lost-contact data before the event
				// is raised.
				INTL_ProcessTouchLost(dataPtr, out var item1, out var item2, out var data);
				TouchLost(item1, item2, data);
			}
		}

		/// <summary>
		/// Needs no decoding because the View arrives already managed; the null-conditional call
		/// makes it a no-op with no subscribers.
		/// </summary>
		private void OnRender(View view)
		{
			Rendered?.Invoke(this, view);
		}

		/// <summary>
		/// Public constructor with an empty body; the base ScriptingObject constructor does
		/// whatever setup it does, and Create below is what produces the native object through
		/// INTL_Create.
		/// </summary>
		public Entity()
		{
		}

		/// <summary>
		/// Runtime-implemented entry points. The first parameter is always the native handle taken
		/// from Ptr, and reference-typed results such as Animator or Model come back as managed
		/// objects from the runtime.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create(object o);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Transform INTL_GetPosition(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetPosition(IntPtr ptr, ref Transform transform);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Animator INTL_GetAnimator(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetAnimator(IntPtr ptr, IntPtr animatorPtr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern PhysicsObjectInteractions INTL_GetPhysicsInteractions(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetPhysicsInteractions(IntPtr ptr, ref PhysicsObjectInteractions value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern ViewFilterFlags INTL_GetViewFilterFlags(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetViewFilterFlags(IntPtr ptr, ViewFilterFlags value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_GetCulling(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetCulling(IntPtr ptr, bool value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_GetCustomRendering(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetCustomRendering(IntPtr ptr, bool value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityLodMode INTL_GetLodMode(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetLodMode(IntPtr ptr, EntityLodMode value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetBoundingVolume(IntPtr ptr, out Vector3 min, out Vector3 max);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBoundingVolume(IntPtr ptr, ref Vector3 min, ref Vector3 max);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetModelInstanceCount(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityModelId INTL_AddModelInstance(IntPtr ptr, IntPtr modelPtr, ref Transform transform);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityModelId INTL_AddAnimatedModelInstance(IntPtr ptr, IntPtr modelPtr, int bone, ref Transform transform);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemoveModelInstance(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearModelInstances(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_FindModelInstance(IntPtr ptr, EntityModelId id);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityModelId INTL_GetModelInstanceId(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Model INTL_GetModelInstanceModel(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Transform INTL_GetModelInstanceTransform(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetModelInstanceModel(IntPtr ptr, int index, IntPtr modelPtr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetModelInstanceTransform(IntPtr ptr, int index, ref Transform transform);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern ulong INTL_GetModelInstanceVisibleLods(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetBodyInstanceCount(IntPtr ptr);
		/// <summary>
		/// Body instances take a physics mode and an interactions value at creation, in addition to
		/// the body and transform.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityBodyId INTL_AddBodyInstance(IntPtr ptr, IntPtr bodyPtr, ref Transform transform, EntityBodyPhysicsMode mode, ref PhysicsObjectInteractions interactions);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityBodyId INTL_AddAnimatedBodyInstance(IntPtr ptr, IntPtr bodyPtr, int bone, ref Transform transform, EntityBodyPhysicsMode mode, ref PhysicsObjectInteractions interactions);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemoveBodyInstance(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearBodyInstances(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_FindBodyInstance(IntPtr ptr, EntityBodyId id);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityBodyId INTL_GetBodyInstanceId(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Body INTL_GetBodyInstanceBody(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Transform INTL_GetBodyInstanceTransform(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityBodyPhysicsMode INTL_GetBodyInstancePhysicsMode(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern PhysicsObjectInteractions INTL_GetBodyInstancePhysicsInteractions(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBodyInstanceBody(IntPtr ptr, int index, IntPtr bodyPtr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBodyInstanceTransform(IntPtr ptr, int index, ref Transform transform);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBodyInstancePhysicsMode(IntPtr ptr, int index, EntityBodyPhysicsMode mode);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBodyInstancePhysicsInteractions(IntPtr ptr, int index, ref PhysicsObjectInteractions interactions);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetDecalInstanceCount(IntPtr ptr);
		/// <summary>
		/// Tint is a packed uint; it is passed to the native side unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityDecalId INTL_AddDecalInstance(IntPtr ptr, IntPtr decalPtr, ref Transform transform, uint tint);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemoveDecalInstance(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearDecalInstances(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_FindDecalInstance(IntPtr ptr, EntityDecalId id);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityDecalId INTL_GetDecalInstanceId(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Decal INTL_GetDecalInstanceDecal(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Transform INTL_GetDecalInstanceTransform(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern uint INTL_GetDecalInstanceTint(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetDecalInstanceDecal(IntPtr ptr, int index, IntPtr decalPtr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetDecalInstanceTransform(IntPtr ptr, int index, ref Transform transform);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetDecalInstanceTint(IntPtr ptr, int index, uint tint);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetLightInstanceCount(IntPtr ptr);
		/// <summary>
		/// Light colour travels as a Vector4 by reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityLightId INTL_AddLightInstance(IntPtr ptr, IntPtr lightPtr, ref Transform transform, ref Vector4 color);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemoveLightInstance(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearLightInstances(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_FindLightInstance(IntPtr ptr, EntityLightId id);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern EntityLightId INTL_GetLightInstanceId(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Light INTL_GetLightInstanceLight(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Transform INTL_GetLightInstanceTransform(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector4 INTL_GetLightInstanceColor(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetLightInstanceLight(IntPtr ptr, int index, IntPtr lightPtr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetLightInstanceTransform(IntPtr ptr, int index, ref Transform transform);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetLightInstanceColor(IntPtr ptr, int index, ref Vector4 color);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetParticleEmitterCount(IntPtr ptr);
		/// <summary>
		/// Emitters are identified by their own native pointer, not by an index or id, in add and
		/// remove alike.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_AddParticleEmitter(IntPtr ptr, IntPtr particleEmitterPtr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemoveParticleEmitter(IntPtr ptr, IntPtr particleEmitterPtr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearParticleEmitters(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Scene INTL_GetScene(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetScene(IntPtr ptr, IntPtr scenePtr);
		/// <summary>
		/// Takes an EntityUpdateFlags value chosen by the caller of EndUpdate.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_EndUpdate(IntPtr ptr, EntityUpdateFlags flags);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_Preload(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_GetCCD(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetCCD(IntPtr ptr, bool value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetSolverIterationsCount(IntPtr ptr, int minPositionIterations, int minVelocityIterations);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMassProperties(IntPtr ptr, float mass, ref Vector3 inertiaTensor, ref Vector3 centerOfMass);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetCenterOfMass(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern float INTL_GetLinearDamping(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetLinearDamping(IntPtr ptr, float value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetLinearVelocity(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetLinearVelocity(IntPtr ptr, ref Vector3 value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern float INTL_GetAngularDamping(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetAngularDamping(IntPtr ptr, float value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetAngularVelocity(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetAngularVelocity(IntPtr ptr, ref Vector3 value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern float INTL_GetMaxAngularVelocity(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMaxAngularVelocity(IntPtr ptr, float value);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_AddForceAtPos(IntPtr ptr, ref Vector3 force, ref Vector3 localPosition, bool impulsive);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_AddForce(IntPtr ptr, ref Vector3 force, bool impulsive);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_AddTorque(IntPtr ptr, ref Vector3 torque, bool impulsive);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearForce(IntPtr ptr, bool impulsive);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearTorque(IntPtr ptr, bool impulsive);
		/// <summary>
		/// Decodes the raw contact record at ptr into both items and the found-contact data.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ProcessTouchFound(IntPtr ptr, out EntityTouchItem item1, out EntityTouchItem item2, out EntityTouchFoundData data);
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ProcessTouchLost(IntPtr ptr, out EntityTouchItem item1, out EntityTouchItem item2, out EntityTouchLostData data);

		/// <summary>
		/// Wraps an already existing native entity whose pointer is handed straight to the base
		/// class, so this path does not go through Create.
		/// </summary>
		internal Entity(IntPtr ptr)
			: base(ptr)
		{
		}
		/// <summary>
		/// Passes this managed object to the native creation call, which gives the native entity a
		/// reference back to its wrapper, and returns the new handle.
		/// </summary>
		internal override IntPtr Create()
		{
			return INTL_Create(this);
		}

		/// <summary>
		/// Forwards flags unchanged; with no argument it uses EntityUpdateFlags.Full.
		/// </summary>
		public void EndUpdate(EntityUpdateFlags flags = EntityUpdateFlags.Full)
		{
			INTL_EndUpdate(Ptr, flags);
		}

		/// <summary>
		/// Forwards straight to INTL_Preload with the entity handle and returns nothing.
		/// </summary>
		public void Preload()
		{
			INTL_Preload(Ptr);
		}

		/// <summary>
		/// Entity-level transform. Each get makes a fresh native call, so to change the position
		/// assign the whole Transform back through the setter.
		/// </summary>
		public Transform Position
		{
			get
			{
				return INTL_GetPosition(Ptr);
			}
			set
			{
				INTL_SetPosition(Ptr, ref value);
			}
		}

		/// <summary>
		/// The setter goes through GetPtrOrNull, unlike the instance methods, which use
		/// GetPtrOrThrow for their resource arguments.
		/// </summary>
		public Animator Animator
		{
			get
			{
				return INTL_GetAnimator(Ptr);
			}
			set
			{
				INTL_SetAnimator(Ptr, value.GetPtrOrNull());
			}
		}

		/// <summary>
		/// Reads and writes ViewFilterFlags directly on the native entity, with no managed copy.
		/// </summary>
		public ViewFilterFlags ViewFilterFlags
		{
			get
			{
				return INTL_GetViewFilterFlags(Ptr);
			}
			set
			{
				INTL_SetViewFilterFlags(Ptr, value);
			}
		}

		/// <summary>
		/// Boolean flag stored natively; get and set each make one extern call.
		/// </summary>
		public bool Culling
		{
			get
			{
				return INTL_GetCulling(Ptr);
			}
			set
			{
				INTL_SetCulling(Ptr, value);
			}
		}

		/// <summary>
		/// EntityLodMode value stored natively and forwarded as is.
		/// </summary>
		public EntityLodMode LodMode
		{
			get
			{
				return INTL_GetLodMode(Ptr);
			}
			set
			{
				INTL_SetLodMode(Ptr, value);
			}
		}

		/// <summary>
		/// Boolean flag stored natively and read back on every access.
		/// </summary>
		public bool CustomRendering
		{
			get
			{
				return INTL_GetCustomRendering(Ptr);
			}
			set
			{
				INTL_SetCustomRendering(Ptr, value);
			}
		}

		/// <summary>
		/// The native side reports the volume as two separate Vector3 corners. The getter starts
		/// from a default BoundingVolume and lets the extern write Min and Max straight into its
		/// fields.
		/// </summary>
		public BoundingVolume BoundingVolume
		{
			get
			{
				BoundingVolume volume = default(BoundingVolume);
				INTL_GetBoundingVolume(Ptr, out volume.Min, out volume.Max);
				return volume;
			}
			set
			{
				// The setter passes the two fields of its own value copy by reference.
				INTL_SetBoundingVolume(Ptr, ref value.Min, ref value.Max);
			}
		}

		/// <summary>
		/// Like Animator, the setter converts the argument with GetPtrOrNull before handing it to
		/// INTL_SetScene.
		/// </summary>
		public Scene Scene
		{
			get
			{
				return INTL_GetScene(Ptr);
			}
			set
			{
				INTL_SetScene(Ptr, value.GetPtrOrNull());
			}
		}

		/// <summary>
		/// Number of model instances, which bounds the index taken by the other model-instance
		/// methods.
		/// </summary>
		public int ModelInstanceCount
		{
			get
			{
				return INTL_GetModelInstanceCount(Ptr);
			}
		}

		/// <summary>
		/// Converts the model with GetPtrOrThrow before the native call. Keep the returned
		/// EntityModelId and use FindModelInstance to get the current index before calling
		/// index-based methods.
		/// </summary>
		public EntityModelId AddModelInstance(Model model, Transform transform)
		{
			return INTL_AddModelInstance(Ptr, model.GetPtrOrThrow(), ref transform);
		}

		/// <summary>
		/// Attaches the instance to the given bone index with the given transform.
		/// </summary>
		public EntityModelId AddAnimatedModelInstance(Model model, int bone, Transform transform)
		{
			return INTL_AddAnimatedModelInstance(Ptr, model.GetPtrOrThrow(), bone, ref transform);
		}

		/// <summary>
		/// With the identity transform; bone -1 attaches the model to no bone.
		/// </summary>
		public EntityModelId AddAnimatedModelInstance(Model model, int bone = -1)
		{
			return AddAnimatedModelInstance(model, bone, Transform.Identity);
		}

		/// <summary>
		/// Takes a position, not an id; to remove by id, first call FindModelInstance.
		/// </summary>
		public void RemoveModelInstance(int index)
		{
			INTL_RemoveModelInstance(Ptr, index);
		}

		public void ClearModelInstances()
		{
			INTL_ClearModelInstances(Ptr);
		}

		/// <summary>
		/// Maps an id returned by AddModelInstance or AddAnimatedModelInstance to the index the
		/// other methods expect.
		/// </summary>
		public int FindModelInstance(EntityModelId id)
		{
			return INTL_FindModelInstance(Ptr, id);
		}

		/// <summary>
		/// Reverse of FindModelInstance: gives the id of the instance at index.
		/// </summary>
		public EntityModelId GetModelInstanceId(int index)
		{
			return INTL_GetModelInstanceId(Ptr, index);
		}

		/// <summary>
		/// Index defaults to 0, so calling it with no argument asks for the first model instance.
		/// </summary>
		public Model GetModelInstanceModel(int index = 0)
		{
			return INTL_GetModelInstanceModel(Ptr, index);
		}

		public Transform GetModelInstanceTransform(int index)
		{
			return INTL_GetModelInstanceTransform(Ptr, index);
		}

		/// <summary>
		/// Replaces the model of an existing instance in place, at the same index; the model goes
		/// through GetPtrOrThrow.
		/// </summary>
		public void SetModelInstanceModel(int index, Model model)
		{
			INTL_SetModelInstanceModel(Ptr, index, model.GetPtrOrThrow());
		}

		public void SetModelInstanceTransform(int index, Transform transform)
		{
			INTL_SetModelInstanceTransform(Ptr, index, ref transform);
		}

		/// <summary>
		/// Returns the native ulong as is, with no conversion.
		/// </summary>
		public ulong GetModelInstanceVisibleLods(int index)
		{
			return INTL_GetModelInstanceVisibleLods(Ptr, index);
		}

		/// <summary>
		/// Number of body instances, which bounds the index taken by the body-instance methods.
		/// </summary>
		public int BodyInstanceCount
		{
			get
			{
				return INTL_GetBodyInstanceCount(Ptr);
			}
		}

		/// <summary>
		/// With only body and transform given, the instance is created with
		/// EntityBodyPhysicsMode.Static and a default PhysicsObjectInteractions value.
		/// </summary>
		public EntityBodyId AddBodyInstance(Body body, Transform transform, EntityBodyPhysicsMode mode = EntityBodyPhysicsMode.Static, PhysicsObjectInteractions interactions = default(PhysicsObjectInteractions))
		{
			return INTL_AddBodyInstance(Ptr, body.GetPtrOrThrow(), ref transform, mode, ref interactions);
		}

		/// <summary>
		/// Bone-attached variant of AddBodyInstance, with the same Static and default-interactions
		/// fallbacks.
		/// </summary>
		public EntityBodyId AddAnimatedBodyInstance(Body body, int bone, Transform transform, EntityBodyPhysicsMode mode = EntityBodyPhysicsMode.Static, PhysicsObjectInteractions interactions = default(PhysicsObjectInteractions))
		{
			return INTL_AddAnimatedBodyInstance(Ptr, body.GetPtrOrThrow(), bone, ref transform, mode, ref interactions);
		}

		/// <summary>
		/// Removes by index; use FindBodyInstance to turn a stored EntityBodyId into an index.
		/// </summary>
		public void RemoveBodyInstance(int index)
		{
			INTL_RemoveBodyInstance(Ptr, index);
		}

		public void ClearBodyInstances()
		{
			INTL_ClearBodyInstances(Ptr);
		}

		/// <summary>
		/// Maps an id from AddBodyInstance or AddAnimatedBodyInstance to the body's index.
		/// </summary>
		public int FindBodyInstance(EntityBodyId id)
		{
			return INTL_FindBodyInstance(Ptr, id);
		}

		public EntityBodyId GetBodyInstanceId(int index)
		{
			return INTL_GetBodyInstanceId(Ptr, index);
		}

		/// <summary>
		/// Reads the Body resource currently held by the instance at index.
		/// </summary>
		public Body GetBodyInstanceBody(int index)
		{
			return INTL_GetBodyInstanceBody(Ptr, index);
		}

		public Transform GetBodyInstanceTransform(int index)
		{
			return INTL_GetBodyInstanceTransform(Ptr, index);
		}

		public EntityBodyPhysicsMode GetBodyInstancePhysicsMode(int index)
		{
			return INTL_GetBodyInstancePhysicsMode(Ptr, index);
		}

		public PhysicsObjectInteractions GetBodyInstancePhysicsInteractions(int index)
		{
			return INTL_GetBodyInstancePhysicsInteractions(Ptr, index);
		}

		/// <summary>
		/// Replaces the body of an existing instance; the body is converted with GetPtrOrThrow.
		/// </summary>
		public void SetBodyInstanceBody(int index, Body body)
		{
			INTL_SetBodyInstanceBody(Ptr, index, body.GetPtrOrThrow());
		}

		public void SetBodyInstanceTransform(int index, Transform transform)
		{
			INTL_SetBodyInstanceTransform(Ptr, index, ref transform);
		}

		/// <summary>
		/// Changes the physics mode chosen at creation for the instance at index.
		/// </summary>
		public void SetBodyInstancePhysicsMode(int index, EntityBodyPhysicsMode mode)
		{
			INTL_SetBodyInstancePhysicsMode(Ptr, index, mode);
		}

		/// <summary>
		/// Replaces the interactions value of one body instance; the entity-wide value is held
		/// separately by the native side.
		/// </summary>
		public void SetBodyInstancePhysicsInteractions(int index, PhysicsObjectInteractions interactions)
		{
			INTL_SetBodyInstancePhysicsInteractions(Ptr, index, ref interactions);
		}

		/// <summary>
		/// Number of decal instances, which bounds the index taken by the decal-instance methods.
		/// </summary>
		public int DecalInstanceCount
		{
			get
			{
				return INTL_GetDecalInstanceCount(Ptr);
			}
		}

		/// <summary>
		/// Tint defaults to 0xFFFFFFFF, every bit set, and is forwarded without conversion.
		/// </summary>
		public EntityDecalId AddDecalInstance(Decal decal, Transform transform, uint tint = 0xFFFFFFFF)
		{
			return INTL_AddDecalInstance(Ptr, decal.GetPtrOrThrow(), ref transform, tint);
		}

		/// <summary>
		/// Removes the decal instance at a position, not by id.
		/// </summary>
		public void RemoveDecalInstance(int index)
		{
			INTL_RemoveDecalInstance(Ptr, index);
		}

		public void ClearDecalInstances()
		{
			INTL_ClearDecalInstances(Ptr);
		}

		/// <summary>
		/// Maps an EntityDecalId from AddDecalInstance to the decal's current index.
		/// </summary>
		public int FindDecalInstance(EntityDecalId id)
		{
			return INTL_FindDecalInstance(Ptr, id);
		}

		public EntityDecalId GetDecalInstanceId(int index)
		{
			return INTL_GetDecalInstanceId(Ptr, index);
		}

		public Decal GetDecalInstanceDecal(int index)
		{
			return INTL_GetDecalInstanceDecal(Ptr, index);
		}

		public Transform GetDecalInstanceTransform(int index)
		{
			return INTL_GetDecalInstanceTransform(Ptr, index);
		}

		/// <summary>
		/// Swaps the decal resource of an existing instance, converting it with GetPtrOrThrow.
		/// </summary>
		public void SetDecalInstanceDecal(int index, Decal decal)
		{
			INTL_SetDecalInstanceDecal(Ptr, index, decal.GetPtrOrThrow());
		}

		public void SetDecalInstanceTransform(int index, Transform transform)
		{
			INTL_SetDecalInstanceTransform(Ptr, index, ref transform);
		}

		/// <summary>
		/// Number of light instances, which bounds the index taken by the light-instance methods.
		/// </summary>
		public int LightInstanceCount
		{
			get
			{
				return INTL_GetLightInstanceCount(Ptr);
			}
		}

		/// <summary>
		/// Unlike decals, lights have no default colour, so the caller must always supply the
		/// Vector4.
		/// </summary>
		public EntityLightId AddLightInstance(Light light, Transform transform, Vector4 color)
		{
			return INTL_AddLightInstance(Ptr, light.GetPtrOrThrow(), ref transform, ref color);
		}

		/// <summary>
		/// Removes by index; use FindLightInstance to get the index for a stored id.
		/// </summary>
		public void RemoveLightInstance(int index)
		{
			INTL_RemoveLightInstance(Ptr, index);
		}

		public void ClearLightInstances()
		{
			INTL_ClearLightInstances(Ptr);
		}

		/// <summary>
		/// Maps an EntityLightId from AddLightInstance to the light's current index.
		/// </summary>
		public int FindLightInstance(EntityLightId id)
		{
			return INTL_FindLightInstance(Ptr, id);
		}

		public EntityLightId GetLightInstanceId(int index)
		{
			return INTL_GetLightInstanceId(Ptr, index);
		}

		public Light GetLightInstanceLight(int index)
		{
			return INTL_GetLightInstanceLight(Ptr, index);
		}

		public Transform GetLightInstanceTransform(int index)
		{
			return INTL_GetLightInstanceTransform(Ptr, index);
		}

		/// <summary>
		/// Replaces the light resource of an existing instance; the light goes through
		/// GetPtrOrThrow.
		/// </summary>
		public void SetLightInstanceLight(int index, Light light)
		{
			INTL_SetLightInstanceLight(Ptr, index, light.GetPtrOrThrow());
		}

		public void SetLightInstanceTransform(int index, Transform transform)
		{
			INTL_SetLightInstanceTransform(Ptr, index, ref transform);
		}

		/// <summary>
		/// Changes only the colour, leaving the light resource and transform as they were.
		/// </summary>
		public void SetLightInstanceColor(int index, Vector4 color)
		{
			INTL_SetLightInstanceColor(Ptr, index, ref color);
		}

		/// <summary>
		/// Count of attached emitters; there are no index-based emitter accessors in this class.
		/// </summary>
		public int ParticleEmitterCount
		{
			get
			{
				return INTL_GetParticleEmitterCount(Ptr);
			}
		}

		/// <summary>
		/// Attaches by object; the emitter is converted with GetPtrOrThrow.
		/// </summary>
		public void AddParticleEmitter(ParticleEmitter particleEmitter)
		{
			INTL_AddParticleEmitter(Ptr, particleEmitter.GetPtrOrThrow());
		}

		/// <summary>
		/// Detaches by the same object reference that was added, resolved again through
		/// GetPtrOrThrow.
		/// </summary>
		public void RemoveParticleEmitter(ParticleEmitter particleEmitter)
		{
			INTL_RemoveParticleEmitter(Ptr, particleEmitter.GetPtrOrThrow());
		}

		public void ClearParticleEmitters()
		{
			INTL_ClearParticleEmitters(Ptr);
		}

		/// <summary>
		/// Boolean flag kept on the native entity and forwarded on each get and set.
		/// </summary>
		public bool CCD
		{
			get
			{
				return INTL_GetCCD(Ptr);
			}
			set
			{
				INTL_SetCCD(Ptr, value);
			}
		}

		/// <summary>
		/// Both minimum iteration counts are set in one call; there is no getter for them.
		/// </summary>
		public void SetSolverIterationsCount(int minPositionIterations, int minVelocityIterations)
		{
			INTL_SetSolverIterationsCount(Ptr, minPositionIterations, minVelocityIterations);
		}

		/// <summary>
		/// Sets mass, inertia tensor and centre of mass together. GetCenterOfMass reads back only
		/// the last of the three.
		/// </summary>
		public void SetMassProperties(float mass, Vector3 inertiaTensor, Vector3 centerOfMass)
		{
			INTL_SetMassProperties(Ptr, mass, ref inertiaTensor, ref centerOfMass);
		}

		public Vector3 GetCenterOfMass()
		{
			return INTL_GetCenterOfMass(Ptr);
		}

		/// <summary>
		/// Damping and velocity come in explicit Get and Set method pairs rather than properties;
		/// each call reaches the native side.
		/// </summary>
		public float GetLinearDamping()
		{
			return INTL_GetLinearDamping(Ptr);
		}

		public void SetLinearDamping(float value)
		{
			INTL_SetLinearDamping(Ptr, value);
		}

		/// <summary>
		/// Returns a fresh Vector3 from the native side on each call.
		/// </summary>
		public Vector3 GetLinearVelocity()
		{
			return INTL_GetLinearVelocity(Ptr);
		}

		public void SetLinearVelocity(Vector3 value)
		{
			INTL_SetLinearVelocity(Ptr, ref value);
		}

		public float GetAngularDamping()
		{
			return INTL_GetAngularDamping(Ptr);
		}

		public void SetAngularDamping(float value)
		{
			INTL_SetAngularDamping(Ptr, value);
		}

		/// <summary>
		/// Angular velocity as a Vector3 read from the native side on every call.
		/// </summary>
		public Vector3 GetAngularVelocity()
		{
			return INTL_GetAngularVelocity(Ptr);
		}

		public void SetAngularVelocity(Vector3 value)
		{
			INTL_SetAngularVelocity(Ptr, ref value);
		}

		/// <summary>
		/// The cap is stored natively; the matching setter forwards the float unchanged.
		/// </summary>
		public float GetMaxAngularVelocity()
		{
			return INTL_GetMaxAngularVelocity(Ptr);
		}

		public void SetMaxAngularVelocity(float value)
		{
			INTL_SetMaxAngularVelocity(Ptr, value);
		}

		/// <summary>
		/// Forwards to INTL_AddForceAtPos, whose parameter calls this position localPosition. The
		/// impulsive flag is passed through unchanged.
		/// </summary>
		public void AddForceLocalized(Vector3 force, Vector3 position, bool impulsive)
		{
			INTL_AddForceAtPos(Ptr, ref force, ref position, impulsive);
		}

		/// <summary>
		/// Adds force at the body as a whole, with no point of application, unlike
		/// AddForceLocalized.
		/// </summary>
		public void AddForce(Vector3 force, bool impulsive)
		{
			INTL_AddForce(Ptr, ref force, impulsive);
		}

		/// <summary>
		/// The parameter is named force, but it is passed as the torque vector to INTL_AddTorque.
		/// </summary>
		public void AddTorque(Vector3 force, bool impulsive)
		{
			INTL_AddTorque(Ptr, ref force, impulsive);
		}

		/// <summary>
		/// The impulsive flag is passed through unchanged, matching the flag of the AddForce calls.
		/// </summary>
		public void ClearForce(bool impulsive)
		{
			INTL_ClearForce(Ptr, impulsive);
		}

		/// <summary>
		/// Torque counterpart of ClearForce, with the impulsive flag forwarded in the same way.
		/// </summary>
		public void ClearTorque(bool impulsive)
		{
			INTL_ClearTorque(Ptr, impulsive);
		}
	}
}
