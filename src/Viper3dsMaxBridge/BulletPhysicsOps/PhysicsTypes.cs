/*
 * Describes rigid bodies and a simulation world on top of the Jitter2 engine. A RigidBody holds a
 * fixed description, and AddTo builds a matching engine body inside a given engine world. World
 * keeps those descriptions in Bodies and their engine bodies in JitterBodies at the same indices.
 * Reset rebuilds every engine body from its description, which restores the starting state.
 * TimeStep is shared by the damping conversion and by the stepping operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;
using JWorld = Jitter2.World;
using JBody = Jitter2.Dynamics.RigidBody;

namespace ViperMaxOperators.BulletPhysicsOps
{
	/// <summary>
	/// Damping is the share of velocity lost per second (as in Bullet); DeactivationTime is in seconds.
	/// </summary>
	public record RigidBodyDynamics(float Mass, float Friction, float Restitution, float LinearDamping, float AngularDamping, float DeactivationTime);

	/// <summary>
	/// The description a body is built from; a World holds the simulated body made from it.
	/// </summary>
	public class RigidBody
	{
		public RigidBody(Matrix transform, Vector3 linearVelocity, IEnumerable<Vector3> points, RigidBodyDynamics dynamics, bool isStatic)
		{
			Transform = transform;
			LinearVelocity = linearVelocity;
			Points = points.ToArray();
			Dynamics = dynamics;
			IsStatic = isStatic;
		}

		public Matrix Transform { get; }
		public Vector3 LinearVelocity { get; }
		public Vector3[] Points { get; }
		public RigidBodyDynamics Dynamics { get; }
		public bool IsStatic { get; }

		internal JBody AddTo(JWorld world)
		{
			var b = world.CreateRigidBody();
			b.AddShape(new PointCloudShape(Points.Select(ToJVector)));
			// Decompose discards the scale, so scale reaches the shape only through the points
			// passed in.
			Transform.Decompose(out _, out var q, out var t);
			b.Position = ToJVector(t);
			b.Orientation = new JQuaternion(q.X, q.Y, q.Z, q.W);
			b.Velocity = ToJVector(LinearVelocity);
			var d = Dynamics;
			b.Friction = d.Friction;
			b.Restitution = d.Restitution;
			b.Damping = (PerStep(d.LinearDamping), PerStep(d.AngularDamping));
			b.DeactivationTime = TimeSpan.FromSeconds(d.DeactivationTime);
			// Static bodies get no mass; only moving ones get mass and inertia.
			if (IsStatic)
				b.MotionType = MotionType.Static;
			else
				b.SetMassInertia(d.Mass);
			return b;
		}

		internal static JVector ToJVector(Vector3 v)
		{
			return new JVector(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Converts loss per second to loss per step, with the rate clamped to 0..1; for example,
		/// 0.5 per second gives 1 - 0.5^(1/60) ≈ 0.0115 per step.
		/// </summary>
		static float PerStep(float perSecond) => 1 - MathF.Pow(1 - Math.Clamp(perSecond, 0, 1), World.TimeStep);
	}

	/// <summary>
	/// A simulation handle: the physics operators change it and return it.
	/// </summary>
	public class World
	{
		internal const float TimeStep = 1 / 60f;
		internal JWorld Jitter;
		internal readonly List<RigidBody> Bodies = new List<RigidBody>();
		internal readonly List<JBody> JitterBodies = new List<JBody>();

		internal World(int subSteps)
		{
			// A substep count of zero or below becomes 1.
			Jitter = new JWorld { SubstepCount = Math.Max(1, subSteps) };
		}

		internal void Reset()
		{
			// Substeps and gravity are copied before the old world is disposed, and bodies are
			// re-added in Bodies order to keep the index pairing.
			var old = Jitter;
			Jitter = new JWorld { SubstepCount = old.SubstepCount, Gravity = old.Gravity };
			old.Dispose();
			JitterBodies.Clear();
			foreach (var b in Bodies)
				JitterBodies.Add(b.AddTo(Jitter));
		}
	}

	public class Constraint
	{
	}
}
