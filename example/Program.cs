// Plays the loader and the engine: an enemy, a gun in its reach, and the player's hand swinging past.
using System.Reflection;
using BoneLib;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.PuppetMasta;
using MelonLoader;
using UnityEngine;
using UnityEngine.AI;

// Loads the mod's assembly by name, creates the type its MelonInfo attribute names and calls
// OnInitializeMelon once before any OnUpdate, as MelonLoader does. Each loop pass sets the stub
// clock and the right hand before OnUpdate, since the stubs change only when assigned.
MelonInfoAttribute info = Assembly.Load("SmartNPCOverhaul").GetCustomAttribute<MelonInfoAttribute>();
MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
mod.OnInitializeMelon();

// Area 0, which NavMesh.AllAreas includes; the enemy, left at the origin, lies on this box.
NavMesh.AddWalkableBox(new Vector3(-9f, 0f, -9f), new Vector3(9f, 0f, 9f), 0);
GameObject enemy = new();
BehaviourBaseNav behaviour = enemy.AddComponent<AIBrain>().behaviour = enemy.AddComponent<BehaviourBaseNav>();
NavMeshAgent agent = behaviour._navAgent = enemy.AddComponent<NavMeshAgent>();
GameObject body = new();
body.transform.SetParent(enemy.transform);
// The enemy hand sits about 0.73 m from the grip at (1, 1, 0): 0.7 across and 0.2 up.
body.transform.position = new Vector3(0.3f, 1.2f, 0f);
BehaviourPuppet puppet = body.AddComponent<BehaviourPuppet>();
(puppet.unpinnedMuscleWeightMlp, puppet.regainPinSpeed, puppet.getUpRegainPinSpeedMlp) = (1f, 9f, 1f);
Hand enemyHand = body.AddComponent<Hand>();
Grip grip = new GameObject().AddComponent<Grip>();
grip.transform.SetParent(new GameObject().AddComponent<Gun>().transform);
grip.transform.position = new Vector3(1f, 1f, 0f);
Player.LeftHand = new GameObject().AddComponent<Hand>();
Player.RightHand = new GameObject().AddComponent<Hand>();

for (int frame = 1; frame <= 120; frame++)
{
    (Time.unscaledDeltaTime, Time.unscaledTime) = (1f / 60f, frame / 60f);
    // frame % 30 binds before the multiply, so x climbs from -1.5 to 1.4 in 0.1 steps, 6 m/s at 60
    // frames a second, then jumps back.
    Player.RightHand.transform.position = new Vector3(-1.5f + frame % 30 * 0.1f, 1.2f, 0f);
    mod.OnUpdate();
}

Console.WriteLine($"Agroed speed {behaviour.agroedSpeed}, gun range {behaviour.gunRange}, accuracy {behaviour.accuracy}");
Console.WriteLine($"Puppet {puppet.unpinnedMuscleWeightMlp}, {puppet.regainPinSpeed}, {puppet.getUpRegainPinSpeedMlp}");
Console.WriteLine($"Agent acceleration {agent.acceleration}, destination {agent.destination}");
Console.WriteLine($"Enemy hand holds the gun: {enemyHand.HasAttachedObject()}");
