using System.Linq;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;

namespace ViperMaxOperators.BulletPhysicsOps
{
	public static class PhysicsOps
	{
		public static World CreateWorld(int subSteps)
		{
			return new World(subSteps);
		}

		public static RigidBodyDynamics CreateRigidBodyDynamics(float mass, float friction, float restitution, float linearDamping, float angularDamping, float deactivationTime)
		{
			return new RigidBodyDynamics(mass, friction, restitution, linearDamping, angularDamping, deactivationTime);
		}

		/// <summary>
		/// A body whose shape is the convex hull of the scaled mesh's points.
		/// </summary>
		public static RigidBody CreateRigidBody(Matrix transform, Vector3 linearVelocity, TriMesh shape, RigidBodyDynamics dynamics, Vector3 scale, bool isStatic)
		{
			return new RigidBody(transform, linearVelocity, shape.Vertices.Select(v => v * scale), dynamics, isStatic);
		}

		public static World AddRigidBody(World world, RigidBody body)
		{
			world.Bodies.Add(body);
			world.JitterBodies.Add(body.AddTo(world.Jitter));
			return world;
		}

		public static World SetGravity(World world, Vector3 gravity)
		{
			world.Jitter.Gravity = RigidBody.ToJVector(gravity);
			return world;
		}

		/// <summary>
		/// Runs the given number of fixed steps of 1/60 s, single-threaded so that results repeat exactly.
		/// </summary>
		public static World StepSimulation(World world, int steps)
		{
			for (int i = 0; i < steps; i++)
				world.Jitter.Step(World.TimeStep, false);
			return world;
		}

		public static RigidBody GetRigidBodyByIndex(World world, int index)
		{
			return world.Bodies[index];
		}

		public static Matrix GetRigidBodyWorldTransform(World world, RigidBody body)
		{
			var b = world.JitterBodies[world.Bodies.IndexOf(body)];
			var o = b.Orientation;
			var p = b.Position;
			return Matrix.CreateFromQuaternion(new Quaternion(o.X, o.Y, o.Z, o.W)) * Matrix.CreateTranslation(p.X, p.Y, p.Z);
		}

		/// <summary>
		/// Rebuilds the world from the bodies added to it, with their starting poses and velocities; gravity and substeps stay.
		/// </summary>
		public static World ResetWorld(World world)
		{
			world.Reset();
			return world;
		}
	}
}
