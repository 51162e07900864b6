using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Represents a 3D transformation consisting of rotation, translation, and scaling.
	/// Rotation is a unit quaternion (normalized), translation is in world space, and
	/// scaling is relative to the local rotation.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack = 4, Size = 40)]
	[DataContract]
	public struct Transform
	{
		/// <summary>
		/// Unit quaternion representing the rotation.
		/// </summary>
		[FieldOffset(0), DataMember]
		public readonly Quaternion Rotation;

		/// <summary>
		/// Translation vector representing the position of the object in world space.
		/// </summary>
		[FieldOffset(16), DataMember]
		public readonly Vector3 Translation;

		/// <summary>
		/// Scaling vector representing the scaling factors along each axis.
		/// </summary>
		[FieldOffset(28), DataMember]
		public readonly Vector3 Scaling;

		/// <summary>
		/// Singleton instance of Transform with identity rotation, translation at zero and normal scaling.
		/// </summary>
		public static readonly Transform Identity = new Transform(new Vector3(0));

		#region Static Functions

		/// <summary>
		/// Create a transform that is positioned at the given position and oriented to look in the given direction.
		/// </summary>
		/// <param name="position">The world-space position of the transform.</param>
		/// <param name="direction">The world-space direction the transform should be looking at.</param>
		/// <param name="up">The up direction to use for determining the right vector.</param>
		/// <returns>A "look at" transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Transform CreateLookTo(Vector3 position, Vector3 direction, Vector3 up)
		{
			return new Transform(position).LookTo(direction, up);
		}

		/// <summary>
		/// Create a transform that is positioned at the given position and oriented to look in the given direction.
		/// </summary>
		/// <param name="position">The world-space position of the transform.</param>
		/// <param name="direction">The world-space direction the transform should be looking at.</param>
		/// <returns>A "look at" transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Transform CreateLookTo(Vector3 position, Vector3 direction)
		{
			return new Transform(position).LookTo(direction);
		}

		/// <summary>
		/// Create a transform that is positioned at the given position and oriented to look at the given target.
		/// </summary>
		/// <param name="position">The world-space position of the transform.</param>
		/// <param name="target">The world-space position which the transform should be looking at.</param>
		/// <param name="up">The up direction to use for determining the right vector.</param>
		/// <returns>A "look at" transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Transform CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
		{
			return new Transform(position).LookAt(target, up);
		}

		/// <summary>
		/// Create a transform that is positioned at the given position and oriented to look at the given target.
		/// </summary>
		/// <param name="position">The world-space position of the transform.</param>
		/// <param name="target">The world-space position which the transform should be looking at.</param>
		/// <returns>A "look at" transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Transform CreateLookAt(Vector3 position, Vector3 target)
		{
			return new Transform(position).LookAt(target);
		}
		#endregion

		/// <summary>
		/// Gets the direction to the right, where the identity rotation is assumed to be <see cref="Vector3.Right"/>.
		/// </summary>
		public Vector3 Right
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this.Rotation.Parent(Vector3.Right); }
		}

		/// <summary>
		/// Gets the direction to the front, where the identity rotation is assumed to be <see cref="Vector3.Forward"/>.
		/// </summary>
		public Vector3 Forward
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this.Rotation.Parent(Vector3.Forward); }
		}

		/// <summary>
		/// Gets the direction upwards, where the identity rotation is assumed to be <see cref="Vector3.Up"/>.
		/// </summary>
		public Vector3 Up
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this.Rotation.Parent(Vector3.Up); }
		}

		/// <summary>
		/// Initializes a new <see cref="Transform"/> instance with the given translation, identity rotation, and normal scaling.
		/// </summary>
		/// <param name="translation">The translation portion of the transform.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform(Vector3 translation)
		{
			// Identity is built through this constructor, so it depends on the identity rotation
			// and unit scaling set here.
			this.Rotation = Quaternion.Identity;
			this.Translation = translation;
			this.Scaling = new Vector3(1.0f);
		}

		/// <summary>
		/// Initializes a new <see cref="Transform"/> instance with the given rotation, zero translation, and normal scaling.
		/// </summary>
		/// <param name="rotation">The rotational portion of the transform.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform(Quaternion rotation)
		{
			this.Rotation = rotation;
			this.Translation = new Vector3(0.0f);
			this.Scaling = new Vector3(1.0f);
		}

		/// <summary>
		/// Initializes a new <see cref="Transform"/> instance with the given rotation and translation, and normal scaling.
		/// </summary>
		/// <param name="rotation">The rotational portion of the transform.</param>
		/// <param name="translation">The translation portion of the transform.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform(Quaternion rotation, Vector3 translation)
		{
			this.Rotation = rotation;
			this.Translation = translation;
			this.Scaling = new Vector3(1.0f);
		}

		/// <summary>
		/// Initializes a new <see cref="Transform"/> instance with the given rotation, translation, and scaling.
		/// </summary>
		/// <param name="rotation">The rotational portion of the transform.</param>
		/// <param name="translation">Th translation portion of the transform.</param>
		/// <param name="scaling">The scaling portion of the transform.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform(Quaternion rotation, Vector3 translation, Vector3 scaling)
		{
			this.Rotation = rotation;
			this.Translation = translation;
			this.Scaling = scaling;
		}

		/// <summary>
		/// Gets whether the transform is finite, i.e. has no infinities or NaNs.
		/// </summary>
		public bool IsFinite
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this.Rotation.IsFinite && this.Translation.IsFinite && this.Scaling.IsFinite; }
		}

		/// <summary>
		/// Gets whether the transform is sane, i.e. has no infinities, NaNs, or undersized rotations
		/// or scalings.
		/// </summary>
		public bool IsSane
		{
			// Unlike IsFinite, this also rejects non-positive scaling. A zero component would make
			// LocalPos and Local divide by zero.
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this.Rotation.IsSane && this.Translation.IsFinite && this.Scaling.IsFinite && this.Scaling > Vector3.Zero; }
		}

		/// <summary>
		/// Gets the angle (in radians) the front direction is turned about the right axis: its
		/// pitch above the horizontal plane, negative below it.
		/// </summary>
		/// <returns>The angle, in radians.</returns>
		public float GetRightRotation()
		{
			var forward = Forward;
			return Mathf.Atan2(forward.Z, forward.XY.Length());
		}

		/// <summary>
		/// Rotate the transform a given <paramref name="angle"/> (in radians) to the right.
		/// </summary>
		/// <param name="angle">The angle, in radians.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform RotateRight(float angle)
		{
			// Pre-multiplying applies the turn about the fixed world Right axis after the existing
			// rotation. RotateX post-multiplies instead, which turns about the object's own axis.
			return new Transform(Quaternion.FromAxisAngle(Vector3.Right, angle).Multiply(this.Rotation), this.Translation, this.Scaling);
		}

		/// <summary>
		/// Rotate the transform a given <paramref name="angle"/> (in radians) forward.
		/// </summary>
		/// <param name="angle">The angle, in radians.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform RotateForward(float angle)
		{
			return new Transform(Quaternion.FromAxisAngle(Vector3.Forward, angle).Multiply(this.Rotation), this.Translation, this.Scaling);
		}

		/// <summary>
		/// Rotate the transform a given <paramref name="angle"/> (in radians) upwards.
		/// </summary>
		/// <param name="angle">The angle, in radians.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform RotateUp(float angle)
		{
			return new Transform(Quaternion.FromAxisAngle(Vector3.Up, angle).Multiply(this.Rotation), this.Translation, this.Scaling);
		}

		/// <summary>
		/// Rotate the transform locally along the X axis.
		/// </summary>
		/// <param name="angle">The angle, in radians.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform RotateX(float angle)
		{
			// Post-multiplying turns about the object's current local axis, not the world axis as
			// RotateRight does.
			return new Transform(this.Rotation.Multiply(Quaternion.FromAxisAngle(Vector3.Right, angle)), this.Translation, this.Scaling);
		}

		/// <summary>
		/// Rotate the transform locally along the Y axis.
		/// </summary>
		/// <param name="angle">The angle, in radians.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform RotateY(float angle)
		{
			return new Transform(this.Rotation.Multiply(Quaternion.FromAxisAngle(Vector3.Forward, angle)), this.Translation, this.Scaling);
		}

		/// <summary>
		/// Rotate the transform locally along the Z axis.
		/// </summary>
		/// <param name="angle">The angle, in radians.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform RotateZ(float angle)
		{
			return new Transform(this.Rotation.Multiply(Quaternion.FromAxisAngle(Vector3.Up, angle)), this.Translation, this.Scaling);
		}

		/// <summary>
		/// Apply a rotation to the transform in the order yaw, pitch, roll.
		/// </summary>
		/// <param name="angles">The angle, in radians, for yaw, pitch, and roll axes.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform RotateYawPitchRoll(Vector3 angles)
		{
			// Yaw comes from Z, pitch from X and roll from Y, applied in that order. Each step
			// pre-multiplies, so later steps turn about world axes, and reordering the calls
			// changes the result.
			return this.RotateUp(angles.Z).RotateRight(angles.X).RotateForward(angles.Y);
		}

		/// <summary>
		/// Scale the transform by the given <paramref name="value"/> relative to this transform's rotation.
		/// </summary>
		/// <param name="value">The scaling factor.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform Scale(Vector3 value)
		{
			// This multiplies the existing scaling rather than replacing it, so repeated calls
			// compound. Use ReplaceScaling to set an absolute value.
			return new Transform(this.Rotation, this.Translation, this.Scaling * value);
		}

		/// <summary>
		/// Translate the transform by the given <paramref name="value"/> relative to world space.
		/// </summary>
		/// <param name="value">The world-space offset to move.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform Translate(Vector3 value)
		{
			return new Transform(this.Rotation, this.Translation + value, this.Scaling);
		}

		/// <summary>
		/// Translate the transform by a given <paramref name="value"/> along its forward vector.
		/// </summary>
		/// <param name="value">The local-space offset to apply.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform TranslateForward(Vector3 value)
		{
			return new Transform(this.Rotation, this.Translation + Forward * value, this.Scaling);
		}

		/// <summary>
		/// Translate the transform by a given <paramref name="value"/> along its right vector.
		/// </summary>
		/// <param name="value">The local-space offset to apply.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform TranslateRight(Vector3 value)
		{
			return new Transform(this.Rotation, this.Translation + Right * value, this.Scaling);
		}

		/// <summary>
		/// Translate the transform by a given <paramref name="value"/> along its up vector.
		/// </summary>
		/// <param name="value">The local-space offset to apply.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform TranslateUp(Vector3 value)
		{
			return new Transform(this.Rotation, this.Translation + Up * value, this.Scaling);
		}

		/// <summary>
		/// Translate the transform by a given <paramref name="value"/> along its local vector.
		/// </summary>
		/// <param name="value">The local-space offset to apply.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform TranslateLocal(Vector3 value)
		{
			// The offset is rotated into world space but not scaled. A local offset of 1 moves one
			// world unit whatever Scaling is.
			return new Transform(this.Rotation, this.Translation + this.Rotation.Parent(value), this.Scaling);
		}

		/// <summary>
		/// Translate the transform by a given <paramref name="value"/> along the X axis.
		/// </summary>
		/// <param name="value">The world-space offset to apply.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform TranslateX(float value)
		{
			return new Transform(this.Rotation, this.Translation + Vector3.Right * value, this.Scaling);
		}

		/// <summary>
		/// Translate the transform by a given <paramref name="value"/> along the Y axis.
		/// </summary>
		/// <param name="value">The world-space offset to apply.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform TranslateY(float value)
		{
			return new Transform(this.Rotation, this.Translation + Vector3.Forward * value, this.Scaling);
		}

		/// <summary>
		/// Translate the transform by a given <paramref name="value"/> along the Z axis.
		/// </summary>
		/// <param name="value">The world-space offset to apply.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform TranslateZ(float value)
		{
			return new Transform(this.Rotation, this.Translation + Vector3.Up * value, this.Scaling);
		}

		/// <summary>
		/// Create a new transform by replacing the <see cref="Rotation"/> with the given <paramref name="value"/>.
		/// </summary>
		/// <param name="value">The new rotation.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform ReplaceRotation(Quaternion value)
		{
			return new Transform(value, this.Translation, this.Scaling);
		}

		/// <summary>
		/// Create a new transform by replacing the <see cref="Translation"/> with the given <paramref name="value"/>.
		/// </summary>
		/// <param name="value">The new translation.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform ReplaceTranslation(Vector3 value)
		{
			return new Transform(this.Rotation, value, this.Scaling);
		}

		/// <summary>
		/// Create a new transform by replacing the <see cref="Scaling"/> with the given <paramref name="value"/>.
		/// </summary>
		/// <param name="value">The new scaling.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform ReplaceScaling(Vector3 value)
		{
			return new Transform(this.Rotation, this.Translation, value);
		}

		/// <summary>
		/// Create a new transform by setting the <see cref="Rotation"/> to the identity transform.
		/// </summary>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform ClearRotation()
		{
			return new Transform(Quaternion.Identity, this.Translation, this.Scaling);
		}

		/// <summary>
		/// Create a new transform by setting the <see cref="Translation"/> to zero.
		/// </summary>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform ClearTranslation()
		{
			return new Transform(this.Rotation, new Vector3(0.0f), this.Scaling);
		}

		/// <summary>
		/// Create a new transform by setting the <see cref="Scaling"/> to one.
		/// </summary>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform ClearScaling()
		{
			return new Transform(this.Rotation, this.Translation, new Vector3(1.0f));
		}

		/// <summary>
		/// Face to the given direction. The facing axis will be aligned with the <paramref name="dir"/>,
		/// meaning that the rotation we get for the side vector depends on the current facing strategy.
		/// </summary>
		/// <param name="dir">The direction to face.</param>
		/// <returns>The resulting transform.</returns>
		/// <exception cref="ArgumentException"><paramref name="dir"/> is not valid because it is zero.</exception>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform FaceRight(Vector3 dir)
		{
			return this.Face(dir, 0, 1, 2);
		}

		/// <summary>
		/// Face to the given direction. The facing axis will be aligned with the <paramref name="dir"/>,
		/// meaning that the rotation we get for the side vector depends on the current facing strategy.
		/// </summary>
		/// <param name="dir">The direction to face.</param>
		/// <returns>The resulting transform.</returns>
		/// <exception cref="ArgumentException"><paramref name="dir"/> is not valid because it is zero.</exception>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform FaceForward(Vector3 dir)
		{
			return this.Face(dir, 1, 2, 0);
		}

		/// <summary>
		/// Face to the given direction. The facing axis will be aligned with the <paramref name="dir"/>,
		/// meaning that the rotation we get for the side vector depends on the current facing strategy.
		/// </summary>
		/// <param name="dir">The direction to face.</param>
		/// <returns>The resulting transform.</returns>
		/// <exception cref="ArgumentException"><paramref name="dir"/> is not valid because it is zero.</exception>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform FaceUp(Vector3 dir)
		{
			return this.Face(dir, 2, 0, 1);
		}

		/// <summary>
		/// Look into the given direction with up as the local up axis.
		/// </summary>
		/// <param name="direction">The direction to look into.</param>
		/// <param name="up">The up direction to use for determining the right vector.</param>
		/// <returns>The resulting transform.</returns>
		public Transform LookTo(Vector3 direction, Vector3 up)
		{
			float len;

			// A zero direction gives len 0, and the transform is returned unchanged rather than
			// failing.
			var dir = direction.TryNormalize(out len);
			if (len <= 0.0f)
				return this;

			// When up is parallel to the direction, the cross product is zero and len is 0, so the
			// current Right axis is used to rebuild an up vector instead.
			var right = dir.Cross(up).TryNormalize(out len);
			Vector3 newUp;
			if (len > 0.0f)
				newUp = right.Cross(dir);
			else
			{
				newUp = this.Right.Cross(dir);
				right = dir.Cross(newUp);
			}

			// The basis is passed as right, forward, up. Translation and scaling are kept.
			return new Transform(Quaternion.FromVectors(right, dir, newUp), this.Translation, this.Scaling);
		}

		/// <summary>
		/// Look into the given direction with the global up axis.
		/// </summary>
		/// <param name="direction">The direction to look into.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform LookTo(Vector3 direction)
		{
			return this.LookTo(direction, Vector3.Up);
		}

		/// <summary>
		/// Look into the given target with up as the local up axis.
		/// </summary>
		/// <param name="target">The target to look at.</param>
		/// <param name="up">The up direction to use for determining the right vector.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform LookAt(Vector3 target, Vector3 up)
		{
			// The target is taken relative to the current translation, so the position must be set
			// before calling this.
			return this.LookTo(target - this.Translation, up);
		}

		/// <summary>
		/// Look into the given target with the global up axis.
		/// </summary>
		/// <param name="target">The target to look at.</param>
		/// <returns>The resulting transform.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform LookAt(Vector3 target)
		{
			return this.LookTo(target - this.Translation);
		}

		/// <summary>
		/// Transform a world-space (parent) position into a local-space position of this transform.
		/// </summary>
		/// <param name="value">A position in world space.</param>
		/// <returns>A position in this transform's local space.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3 LocalPos(Vector3 value)
		{
			// This reverses ParentPos step by step in the opposite order: subtract translation,
			// undo rotation, then undo scaling. A zero scaling component yields infinities.
			return this.Rotation.Local(value - this.Translation) / this.Scaling;
		}

		/// <summary>
		/// Transform a world-space (parent) direction into a local-space direction of this transform.
		/// </summary>
		/// <param name="value">A direction in world space.</param>
		/// <returns>A direction in this transform's local space.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3 LocalDir(Vector3 value)
		{
			// The result is normalized, so only the direction survives and the input length is
			// discarded.
			return (this.Rotation.Local(value) * this.Scaling).Normalize();
		}

		/// <summary>
		/// Transform the world-space (parent) transformation into a local-space transformation of this transform.
		/// </summary>
		/// <param name="value">A transformation in world space.</param>
		/// <returns>A transformation in this transform's local space.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform Local(Transform value)
		{
			// The rotation, position and scaling are each expressed relative to this transform.
			// Scaling divides per component, so zero scaling gives infinities.
			return new Transform(this.Rotation.Local(value.Rotation), this.LocalPos(value.Translation), value.Scaling / this.Scaling);
		}

		/// <summary>
		/// Transform a local-space position of this transform into a world-space (parent) position.
		/// </summary>
		/// <param name="value">A position in local space.</param>
		/// <returns>A position in parent's space.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3 ParentPos(Vector3 value)
		{
			// Scaling is applied first, then rotation, then translation. Local never appears in
			// the rotated frame unscaled.
			return this.Translation + this.Rotation.Parent(value * this.Scaling);
		}

		/// <summary>
		/// Transform a local-space direction of this transformed object into a direction in world space (parent's space).
		/// </summary>
		/// <param name="value">A direction in local space.</param>
		/// <returns>A direction in parent's space.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3 ParentDir(Vector3 value)
		{
			// The result is normalized after dividing by scaling. Zero scaling components give
			// infinities before normalization.
			return this.Rotation.Parent((value / this.Scaling).Normalize());
		}

		/// <summary>
		/// Transform the local-space transformation of this transforms into a world-space (parent) transformation.
		/// </summary>
		/// <param name="value">A transformation in local space.</param>
		/// <returns>A transformation in parent's space.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Transform Parent(Transform value)
		{
			// Composing with Local reverses it: Parent(Local(x)) gives back x up to floating-point
			// error.
			return new Transform(this.Rotation.Parent(value.Rotation), this.ParentPos(value.Translation), this.Scaling * value.Scaling);
		}

		#region Object API

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current instance.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			// XOR of the field hashes. Equal transforms hash equally because == compares exactly
			// these three fields.
			return this.Rotation.GetHashCode() ^ this.Translation.GetHashCode() ^ this.Scaling.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj)
		{
			// The type check comes before the unboxing cast, so a non-Transform or null returns
			// false instead of throwing.
			return obj is Transform && this == (Transform)obj;
		}

		/// <summary>
		/// Compares two transforms whether they are equal.
		/// </summary>
		/// <param name="t1">The first transform to compare.</param>
		/// <param name="t2">The second transform to compare.</param>
		/// <returns>true if the two transforms are equal; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Transform t1, Transform t2)
		{
			return t1.Rotation == t2.Rotation && t1.Translation == t2.Translation && t1.Scaling == t2.Scaling;
		}

		/// <summary>
		/// Compares two transform whether they are not equal.
		/// </summary>
		/// <param name="t1">The first transform to compare.</param>
		/// <param name="t2">The second transform to compare.</param>
		/// <returns>true if the two transforms are not equal; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Transform t1, Transform t2)
		{
			return t1.Rotation != t2.Rotation || t1.Translation != t2.Translation || t1.Scaling != t2.Scaling;
		}

		/// <summary>
		/// Return a readable string that represents this instance.
		/// </summary>
		/// <returns>A readable string that represents this instance.</returns>
		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", this.Rotation, this.Translation, this.Scaling);
		}
		#endregion

		#region Private API

		/// <summary>
		/// The axis at index1 is aligned to dir. The axis at index2 is kept as close to its current
		/// direction as possible, and index3 is derived. For example, FaceRight (0, 1, 2) sets
		/// Right to dir, keeps Forward near its current direction, and derives Up as dir × Forward.
		/// </summary>
		private Transform Face(Vector3 dir, int index1, int index2, int index3)
		{
			var dirVec = new[] { this.Right, this.Forward, this.Up };
			float len;

			dir = dir.Normalize();
			var dirVec2 = dirVec[index2];
			// This is zero when dir is parallel to the index2 axis, so the index2 axis cannot be
			// kept.
			var dirVec3 = dir.Cross(dirVec2).TryNormalize(out len);
			if (len > 0.0f)
				dirVec2 = dirVec3.Cross(dir);
			else
			{
				// As a fallback, the index3 axis is used to derive index2. This fails only if dir
				// is parallel to both other axes.
				dirVec2 = dirVec[index3].Cross(dir).TryNormalize(out len);
				if (len > 0.0f)
					dirVec3 = dir.Cross(dirVec2);
				else
					throw new InvalidOperationException();
			}

			dirVec[index1] = dir;
			dirVec[index2] = dirVec2;
			dirVec[index3] = dirVec3;

			// The array is always in right, forward, up order here, whichever axis was faced.
			return new Transform(Quaternion.FromVectors(dirVec[0], dirVec[1], dirVec[2]), this.Translation, this.Scaling);
		}

		#endregion
	}
}
