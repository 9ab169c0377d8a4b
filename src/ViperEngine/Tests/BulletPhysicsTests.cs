/*
 * Checks through evaluated node graphs that the rigid-body world operators give repeatable
 * results. Each test builds one or two worlds holding the same single body, placed by a
 * translation to z = 10, with gravity (0, 0, -10). It steps the worlds in different ways and reads
 * body 0's transform through GetRigidBodyByIndex and GetRigidBodyWorldTransform. TestNode then
 * compares the result of Equal on the two transforms with the expected bool. Each SetGravity,
 * StepSimulation or ResetWorld node takes the previous world node as input, so the chain of nodes
 * sets the order of operations.
 */
using ViperEngine;
using ViperEngine.Util;
using NUnit.Framework;

namespace ViperEngine.Tests
{
	[TestFixture]
	public class BulletPhysicsTests : ViperTestFramework
	{
		public static string ViperBaseDirectory
		{
			// Resolves to <AssemblyDirectory>/MaxCreationGraph, and CompoundsDirectory below adds
			// /Compounds.
			get { return System.IO.Path.Combine(AssemblyDirectory, "MaxCreationGraph"); }
		}


		public static string CompoundsDirectory
		{
			get { return System.IO.Path.Combine(ViperBaseDirectory, "Compounds"); }
		}



		[SetUp]
		public void SetUp()
		{
			// Runs before every test: operators are registered with Viper first, and then the
			// compounds in CompoundsDirectory are loaded and registered.
			Viper3dsMaxBridge.Main.RegisterOperatorsWithViper(false);
			ViperCompound.LoadAndRegisterCompounds(CompoundsDirectory, false);
		}


		[Test]
		public void TestBulletPhysics1()
		{
			// Test a simple bullet physics simulation ... true (equal)

			ViperNode worldNode1 = Node("CreateWorld", 0);
			// The same dynamics node feeds both bodies, so any difference between the worlds comes
			// from how they were stepped.
			ViperNode properties1 = Node("CreateRigidBodyDynamics", 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
			ViperNode rigidBody1 = Node("CreateRigidBody", Node("TranslationMatrix", Node("Vector3", 0f, 0f, 10f)), Node("Vector3", 0f, 0f, 0f), Node("Icosahedron", 1f), properties1, Node("Vector3", 1f, 1f, 1f), false);
			ViperNode rigidBody1Added = Node("AddRigidBody", worldNode1, rigidBody1);
			ViperNode gravitySet1 = Node("SetGravity", rigidBody1Added, Node("Vector3", 0f, 0f, -10f));
			Node("GetRigidBodyWorldTransform", gravitySet1, Node("GetRigidBodyByIndex", gravitySet1, 0));
			// One call of 1000 steps; the second world reaches 1000 through 500 + 500, so Equal
			// holds only if splitting the stepping leaves the result unchanged.
			ViperNode gravitySet1Step1000 = Node("StepSimulation", gravitySet1, 1000);
			ViperNode m1g = Node("GetRigidBodyWorldTransform", gravitySet1Step1000, Node("GetRigidBodyByIndex", gravitySet1Step1000, 0));

			ViperNode worldNode2 = Node("CreateWorld", 0);
			ViperNode rigidBody2 = Node("CreateRigidBody", Node("TranslationMatrix", Node("Vector3", 0f, 0f, 10f)), Node("Vector3", 0f, 0f, 0f), Node("Icosahedron", 1f), properties1, Node("Vector3", 1f, 1f, 1f), false);
			ViperNode rigidBody2Added = Node("AddRigidBody", worldNode2, rigidBody2);
			ViperNode gravitySet2 = Node("SetGravity", rigidBody2Added, Node("Vector3", 0f, 0f, -10f));
			ViperNode stepped500_1 = Node("StepSimulation", gravitySet2, 500);
			ViperNode stepped500_2 = Node("StepSimulation", stepped500_1, 500);
			ViperNode m2g = Node("GetRigidBodyWorldTransform", stepped500_2, Node("GetRigidBodyByIndex", stepped500_2, 0));
			ViperNode match1 = Node("Equal", m1g, m2g);
			TestNode(match1, true);
		}


		[Test]
		public void TestBulletPhysics2()
		{
			// Test a simple bullet physics simulation ... false (not equal)

			ViperNode worldNode1 = Node("CreateWorld", 0);
			ViperNode properties1 = Node("CreateRigidBodyDynamics", 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
			ViperNode rigidBody1 = Node("CreateRigidBody", Node("TranslationMatrix", Node("Vector3", 0f, 0f, 10f)), Node("Vector3", 0f, 0f, 0f), Node("Icosahedron", 1f), properties1, Node("Vector3", 1f, 1f, 1f), false);
			ViperNode rigidBody1Added = Node("AddRigidBody", worldNode1, rigidBody1);
			ViperNode gravitySet1 = Node("SetGravity", rigidBody1Added, Node("Vector3", 0f, 0f, -10f));
			// Read straight after SetGravity, before any step, so this is the body's starting
			// transform.
			ViperNode m1g = Node("GetRigidBodyWorldTransform", gravitySet1, Node("GetRigidBodyByIndex", gravitySet1, 0));
			ViperNode gravitySet1Step1000 = Node("StepSimulation", gravitySet1, 1000);
			ViperNode m1gs = Node("GetRigidBodyWorldTransform", gravitySet1Step1000, Node("GetRigidBodyByIndex", gravitySet1Step1000, 0));
			// After 1000 steps under gravity the body is expected to have left z = 10, so the two
			// transforms differ.
			ViperNode match1 = Node("Equal", m1g, m1gs);
			TestNode(match1, false);
		}


		[Test]
		public void TestBulletPhysics3()
		{
			// Test a simple bullet physics simulation ... false (first world never stepped)

			ViperNode worldNode1 = Node("CreateWorld", 0);
			ViperNode properties1 = Node("CreateRigidBodyDynamics", 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
			ViperNode rigidBody1 = Node("CreateRigidBody", Node("TranslationMatrix", Node("Vector3", 0f, 0f, 10f)), Node("Vector3", 0f, 0f, 0f), Node("Icosahedron", 1f), properties1, Node("Vector3", 1f, 1f, 1f), false);
			ViperNode rigidBody1Added = Node("AddRigidBody", worldNode1, rigidBody1);
			ViperNode gravitySet1 = Node("SetGravity", rigidBody1Added, Node("Vector3", 0f, 0f, -10f));
			ViperNode m1g = Node("GetRigidBodyWorldTransform", gravitySet1, Node("GetRigidBodyByIndex", gravitySet1, 0));

			// This world is stepped 500 + 500 = 1000 times, while the first world is never
			// stepped, so their transforms are expected to differ.
			ViperNode worldNode2 = Node("CreateWorld", 0);
			
			ViperNode rigidBody2 = Node("CreateRigidBody", Node("TranslationMatrix", Node("Vector3", 0f, 0f, 10f)), Node("Vector3", 0f, 0f, 0f), Node("Icosahedron", 1f), properties1, Node("Vector3", 1f, 1f, 1f), false);
			ViperNode rigidBody2Added = Node("AddRigidBody", worldNode2, rigidBody2);
			ViperNode gravitySet2 = Node("SetGravity", rigidBody2Added, Node("Vector3", 0f, 0f, -10f));
			ViperNode stepped500_1 = Node("StepSimulation", gravitySet2, 500);
			ViperNode stepped500_2 = Node("StepSimulation", stepped500_1, 500);
			ViperNode m2g = Node("GetRigidBodyWorldTransform", stepped500_2, Node("GetRigidBodyByIndex", stepped500_2, 0));
			ViperNode match1 = Node("Equal", m1g, m2g);
			TestNode(match1, false);
		}


		[Test]
		public void TestBulletPhysics4()
		{
			// Test a simple bullet physics simulation ... true (reset)

			ViperNode worldNode0 = Node("CreateWorld", 0);
			ViperNode properties1 = Node("CreateRigidBodyDynamics", 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
			ViperNode rigidBody1 = Node("CreateRigidBody", Node("TranslationMatrix", Node("Vector3", 0f, 0f, 10f)), Node("Vector3", 0f, 0f, 0f), Node("Icosahedron", 1f), properties1, Node("Vector3", 1f, 1f, 1f), false);
			ViperNode rigidBody1Added = Node("AddRigidBody", worldNode0, rigidBody1);
			ViperNode gravitySet1 = Node("SetGravity", rigidBody1Added, Node("Vector3", 0f, 0f, -10f));
			Node("GetRigidBodyWorldTransform", gravitySet1, Node("GetRigidBodyByIndex", gravitySet1, 0));
			// 10000 + 10000 = 20000 steps in total for the reference world.
			ViperNode stepped10000 = Node("StepSimulation", gravitySet1, 10000);
			ViperNode stepped10000_2 = Node("StepSimulation", stepped10000, 10000);
			ViperNode m1gs = Node("GetRigidBodyWorldTransform", stepped10000_2, Node("GetRigidBodyByIndex", stepped10000_2, 0));


			ViperNode worldNode1 = Node("CreateWorld", 0);
			ViperNode rigidBody2 = Node("CreateRigidBody", Node("TranslationMatrix", Node("Vector3", 0f, 0f, 10f)), Node("Vector3", 0f, 0f, 0f), Node("Icosahedron", 1f), properties1, Node("Vector3", 1f, 1f, 1f), false);
			ViperNode rigidBody1Added2 = Node("AddRigidBody", worldNode1, rigidBody2);
			ViperNode gravitySet2 = Node("SetGravity", rigidBody1Added2, Node("Vector3", 0f, 0f, -10f));
			ViperNode step5000_2 = Node("StepSimulation", gravitySet2, 5000);
			// The second world has already taken 5000 steps before ResetWorld.
			ViperNode m2gs = Node("ResetWorld", step5000_2);

			// Again 10000 + 10000 steps after the reset, so Equal holds only if ResetWorld returns
			// the body to its starting state and the earlier 5000 steps have no effect.
			ViperNode set5000_2_1 = Node("StepSimulation", m2gs, 10000);
			ViperNode set5000_2_2 = Node("StepSimulation", set5000_2_1, 10000);
			ViperNode m2gsReset = Node("GetRigidBodyWorldTransform", set5000_2_2, Node("GetRigidBodyByIndex", set5000_2_2, 0));
			ViperNode match1 = Node("Equal", m1gs, m2gsReset);
			TestNode(match1, true);
		}

	}
}
