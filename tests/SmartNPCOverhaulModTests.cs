/*
 * Drives the mod through the stubs: each test builds enemies, guns and hands, advances the clock
 * with Frame or SwingPast so OnUpdate runs, and checks the fields the mod wrote. Scene objects,
 * NavMesh boxes, the clock and the player's hands are static, so the constructor, which xUnit runs
 * before every test, clears and rebuilds them. Every enemy stands at the origin on the one flat
 * box.
 */
using System.Reflection;
using BoneLib;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.PuppetMasta;
using MelonLoader;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace SmartNPCOverhaul.Tests;

public sealed class SmartNPCOverhaulModTests
{
    /// <summary>
    /// 1/64 is exact in binary, so each SwingPast adds exactly 0.5 s to the clock.
    /// </summary>
    private const float ShortFrame = 1f / 64f;
    private readonly MelonMod _mod;

    public SmartNPCOverhaulModTests()
    {
        UnityEngine.Object.UnloadScene();
        NavMesh.RemoveAllNavMeshData();
        NavMesh.AddWalkableBox(new Vector3(-9f, 0f, -9f), new Vector3(9f, 0f, 9f), 0);
        Time.unscaledTime = 0f;
        Player.LeftHand = new GameObject().AddComponent<Hand>();
        Player.RightHand = new GameObject().AddComponent<Hand>();
        // As the loader does.
        _mod = (MelonMod)Activator.CreateInstance(typeof(SmartNPCOverhaulMod).Assembly.GetCustomAttribute<MelonInfoAttribute>().SystemType);
    }

    [Fact]
    public void LoadWritesTheLoadedLine()
    {
        StringWriter output = new();
        Console.SetOut(output);
        _mod.OnInitializeMelon();
        Assert.StartsWith("[SmartNPCOverhaul] Loaded.", output.ToString());
    }

    [Fact]
    public void CombatValuesAreRaisedOrCapped()
    {
        // Three fields start above the values asserted later and gunRange at the 30 it must keep;
        // the rest start at 0.
        BehaviourBaseNav weak = Enemy().behaviour;
        (weak.aiTickFreq, weak.throwMinRange, weak.throwCooldown, weak.gunRange) = (1f, 3f, 5f, 30f);
        Frame(ShortFrame);
        Assert.Equal((1.5f, 150f, 3.2f, 210f, 0.15f), (weak.roamSpeed, weak.roamAngSpeed, weak.agroedSpeed, weak.agroedAngSpeed, weak.aiTickFreq));
        Assert.Equal((true, 1.5f, 8f, 5f, 2.5f), (weak.enableThrowAttack, weak.throwMinRange, weak.throwMaxRange, weak.throwVelocity, weak.throwCooldown));
        Assert.Equal((30f, 0.65f, 2, 8f, 210f), (weak.gunRange, weak.accuracy, weak.burstSize, weak._navAgent.acceleration, weak._navAgent.angularSpeed));
        weak.accuracy = 0f;
        Frame(ShortFrame);
        // Not again within half a second.
        Assert.Equal(0f, weak.accuracy);
    }

    [Fact]
    public void RagdollStaysLimpLonger()
    {
        BehaviourPuppet puppet = Child(Enemy().transform, default).AddComponent<BehaviourPuppet>();
        (puppet.unpinnedMuscleWeightMlp, puppet.regainPinSpeed, puppet.getUpRegainPinSpeedMlp) = (1f, 5f, 1f);
        Frame(ShortFrame);
        Assert.Equal((0.75f, 2f, 0.8f), (puppet.unpinnedMuscleWeightMlp, puppet.regainPinSpeed, puppet.getUpRegainPinSpeedMlp));
    }

    [Fact]
    public void FastHandNearbyMakesTheEnemySidestepOncePerCooldown()
    {
        AIBrain brain = Enemy();
        NavMeshAgent agent = brain.behaviour._navAgent;
        NavMeshAgent neighbour = Enemy().behaviour._navAgent;
        Frame(ShortFrame);
        SwingPast();
        // Enemy makes five objects, so two brains' IDs differ by 5 and have opposite parity, hence
        // the neighbour's opposite sidestep. The swing moves the hand 0.125 m in 1/64 s, 8 m/s.
        Vector3 sidestep = new(0f, 0f, (brain.GetInstanceID() & 1) != 0 ? 1.4f : -1.4f);
        Assert.Equal(sidestep, agent.destination);
        Assert.Equal(-sidestep, neighbour.destination);

        agent.destination = default;
        // These swings come 0.5 s and 1 s after the dodge and are held back; the next, 1.5 s
        // after, dodges again.
        SwingPast();
        SwingPast();
        Assert.Equal(default, agent.destination);
        SwingPast();
        Assert.Equal(sidestep, agent.destination);
    }

    [Fact]
    public void FreeEnemyHandGrabsTheNearestFreeGunGrip()
    {
        Transform enemy = Enemy().transform;
        Hand EnemyHand() => Child(enemy, Vector3.up).AddComponent<Hand>();
        (Hand busy, Hand hand, Hand otherHand) = (EnemyHand(), EnemyHand(), EnemyHand());
        // From the hands at (0, 1, 0) the grips lie 0.1, 0.2, 0.5, 1 and 1.9 m away; the nearest
        // is held and the next has no Gun above it.
        Gun(new Vector3(0.1f, 1f, 0f)).OnGrabConfirm(busy, true);
        Grip gunless = Child(null, new Vector3(0.2f, 1f, 0f)).AddComponent<Grip>();
        Grip near = Gun(new Vector3(0.5f, 1f, 0f));
        Grip far = Gun(new Vector3(1f, 1f, 0f));
        Grip outOfReach = Gun(new Vector3(0f, 1f, 1.9f));
        Frame(ShortFrame);
        // hand is listed before otherHand among the enemy's children, and only one of them grabs.
        Assert.True(near.HasAttachedHands() && hand.HasAttachedObject());
        Assert.False(gunless.HasAttachedHands() || far.HasAttachedHands() || outOfReach.HasAttachedHands() || otherHand.HasAttachedObject());
    }

    [Fact]
    public void DeadAndBehaviourlessBrainsAreLeftAlone()
    {
        AIBrain dead = Enemy();
        dead.isDead = true;
        AIBrain empty = Enemy();
        empty.behaviour = null;
        BehaviourPuppet puppet = empty.gameObject.AddComponent<BehaviourPuppet>();
        puppet.regainPinSpeed = 5f;
        Frame(ShortFrame);
        // The puppet keeps the 5 that the ragdoll test turns into 2, as it sits on a brain with no
        // behaviour.
        Assert.Equal((0f, 5f), (dead.behaviour.gunRange, puppet.regainPinSpeed));
    }

    [Fact]
    public void NoDodgeFromAJustSeenSlowOrDistantHandNorOffTheNavMesh()
    {
        NavMeshAgent agent = Enemy().behaviour._navAgent;
        agent.destination = Vector3.up;
        Player.RightHand.transform.position = new Vector3(0.5f, 1f, 0f);
        Frame(ShortFrame);
        // With deltaTime a quarter frame, a speed taken from it would read 12.8 m/s instead of 3.2
        // for the next swing.
        Time.deltaTime = ShortFrame / 4f;
        // 0.05 m in 1/64 s is 3.2 m/s.
        SwingPast(0f, 0.05f);
        // 8 m/s, but ending 1.8 m along x.
        SwingPast(1.8f, 0.125f);
        // The only box has area 0, so SamplePosition with this mask finds nothing.
        agent.areaMask = 1 << 1;
        SwingPast();
        Assert.Equal(Vector3.up, agent.destination);
        // None of these spent the cooldown.
        agent.areaMask = NavMesh.AllAreas;
        SwingPast();
        Assert.NotEqual(Vector3.up, agent.destination);
    }

    private static AIBrain Enemy()
    {
        GameObject enemy = new();
        AIBrain brain = enemy.AddComponent<AIBrain>();
        brain.behaviour = enemy.AddComponent<BehaviourBaseNav>();
        brain.behaviour._navAgent = enemy.AddComponent<NavMeshAgent>();
        return brain;
    }

    /// <summary>
    /// The grip sits under the Gun object so GetComponentInParent&lt;Gun&gt; finds it, and gets the
    /// position itself since stub children do not follow parents.
    /// </summary>
    private static Grip Gun(Vector3 position) => Child(Child(null, position).AddComponent<Gun>().transform, position).AddComponent<Grip>();

    private static GameObject Child(Transform parent, Vector3 position)
    {
        GameObject child = new();
        child.transform.SetParent(parent);
        child.transform.position = position;
        return child;
    }

    private void Frame(float deltaTime)
    {
        (Time.unscaledDeltaTime, Time.unscaledTime) = (deltaTime, Time.unscaledTime + deltaTime);
        _mod.OnUpdate();
    }

    // Half a second, ending with the right hand moving by step to (x, 1, 0) in a short frame.
    private void SwingPast(float x = 0f, float step = 0.125f)
    {
        Player.RightHand.transform.position = new Vector3(x - step, 1f, 0f);
        Frame(0.5f - ShortFrame);
        Player.RightHand.transform.position = new Vector3(x, 1f, 0f);
        Frame(ShortFrame);
    }
}
