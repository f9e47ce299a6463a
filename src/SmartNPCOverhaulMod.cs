/*
 * Every frame, the player's hand positions are sampled to estimate hand velocities, and every half
 * second of unscaled time all AI brains and grips in the scene are scanned. For each living brain
 * with a behaviour, movement, throw and gun settings are pushed toward fixed bounds and ragdoll
 * pin recovery is softened. The NPC also sidesteps along the navmesh when a fast player hand comes
 * close, and one empty NPC hand grabs the nearest free gun grip. Hand velocities are shared state,
 * refreshed before each scan, and per-brain dodge cooldowns are keyed by instance ID.
 */
using System.Collections.Generic;
using BoneLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.PuppetMasta;
using MelonLoader;
using UnityEngine;
using UnityEngine.AI;

[assembly: MelonInfo(typeof(SmartNPCOverhaul.SmartNPCOverhaulMod), "SmartNPCOverhaul", "1.0.0", "SmartNPCOverhaul developers")]

namespace SmartNPCOverhaul;

public sealed class SmartNPCOverhaulMod : MelonMod
{
    private const float BrainScanInterval = 0.5f;
    private const float DodgeCooldown = 1.1f;
    private const float DodgeHandSpeed = 3.5f;
    private const float DodgeDistance = 2f;
    private const float WeaponPickupDistance = 1.8f;

    /// <summary>
    /// Starts at 0, so the first update runs a scan immediately.
    /// </summary>
    private float _nextBrainScan;
    private Vector3 _lastLeftHandPosition;
    private Vector3 _lastRightHandPosition;
    private Vector3 _leftHandVelocity;
    private Vector3 _rightHandVelocity;
    /// <summary>
    /// Cleared while either hand is missing; the first frame back only records positions, so no
    /// velocity spans the gap, and old velocities are kept until then.
    /// </summary>
    private bool _haveHandPositions;
    /// <summary>
    /// Entries are added per brain instance ID and never removed.
    /// </summary>
    private readonly Dictionary<int, float> _nextDodgeTime = new();

    public override void OnInitializeMelon()
    {
        LoggerInstance.Msg("Loaded. BoneLib is required for player-hand tracking.");
    }

    public override void OnUpdate()
    {
        UpdatePlayerHandVelocities();

        // Velocity sampling above runs every frame, before this throttle, so scans see a one-frame
        // velocity.
        if (Time.unscaledTime < _nextBrainScan)
            return;

        _nextBrainScan = Time.unscaledTime + BrainScanInterval;
        TuneNPCs();
    }

    private void UpdatePlayerHandVelocities()
    {
        Hand? leftHand = Player.LeftHand;
        Hand? rightHand = Player.RightHand;

        if (leftHand == null || rightHand == null)
        {
            _haveHandPositions = false;
            return;
        }

        Vector3 leftPosition = leftHand.transform.position;
        Vector3 rightPosition = rightHand.transform.position;
        float deltaTime = Time.unscaledDeltaTime;

        // Example: a hand moving 0.05 m in a 0.01 s frame gives 5 m/s, above the 3.5 m/s dodge
        // threshold; the deltaTime check avoids dividing by zero.
        if (_haveHandPositions && deltaTime > 0f)
        {
            _leftHandVelocity = (leftPosition - _lastLeftHandPosition) / deltaTime;
            _rightHandVelocity = (rightPosition - _lastRightHandPosition) / deltaTime;
        }

        _lastLeftHandPosition = leftPosition;
        _lastRightHandPosition = rightPosition;
        _haveHandPositions = true;
    }

    private void TuneNPCs()
    {
        // Both arrays are fetched once per scan; the grip array is shared by every brain's pickup
        // check.
        Il2CppArrayBase<AIBrain> brains = UnityEngine.Object.FindObjectsOfType<AIBrain>();
        Il2CppArrayBase<Grip> grips = UnityEngine.Object.FindObjectsOfType<Grip>();

        for (int i = 0; i < brains.Length; i++)
        {
            AIBrain brain = brains[i];
            if (brain == null || brain.isDead || brain.behaviour == null)
                continue;

            BehaviourBaseNav behaviour = brain.behaviour;
            ImproveCombatBehaviour(behaviour);
            ImproveRagdoll(brain);
            TryDodge(brain, behaviour);
            TryPickUpNearbyGun(brain, grips);
        }
    }

    /// <summary>
    /// Max and Min keep values that already pass a bound, e.g. agroedSpeed 2.0 becomes 3.2 while
    /// 4.0 stays 4.0; aiTickFreq is capped at 0.15.
    /// </summary>
    private static void ImproveCombatBehaviour(BehaviourBaseNav behaviour)
    {
        behaviour.roamSpeed = Mathf.Max(behaviour.roamSpeed, 1.5f);
        behaviour.roamAngSpeed = Mathf.Max(behaviour.roamAngSpeed, 150f);
        behaviour.agroedSpeed = Mathf.Max(behaviour.agroedSpeed, 3.2f);
        behaviour.agroedAngSpeed = Mathf.Max(behaviour.agroedAngSpeed, 210f);
        behaviour.aiTickFreq = Mathf.Min(behaviour.aiTickFreq, 0.15f);

        behaviour.enableThrowAttack = true;
        behaviour.throwMinRange = Mathf.Min(behaviour.throwMinRange, 1.5f);
        behaviour.throwMaxRange = Mathf.Max(behaviour.throwMaxRange, 8f);
        behaviour.throwVelocity = Mathf.Max(behaviour.throwVelocity, 5f);
        // Cooldowns of 0.05 or less are left alone; larger ones are capped at 2.5.
        if (behaviour.throwCooldown > 0.05f)
            behaviour.throwCooldown = Mathf.Min(behaviour.throwCooldown, 2.5f);

        behaviour.gunRange = Mathf.Max(behaviour.gunRange, 16f);
        behaviour.accuracy = Mathf.Max(behaviour.accuracy, 0.65f);
        behaviour.burstSize = Mathf.Max(behaviour.burstSize, 2);

        NavMeshAgent? agent = behaviour._navAgent;
        if (agent != null)
        {
            agent.acceleration = Mathf.Max(agent.acceleration, 8f);
            agent.angularSpeed = Mathf.Max(agent.angularSpeed, 210f);
        }
    }

    private static void ImproveRagdoll(AIBrain brain)
    {
        BehaviourPuppet? puppet = brain.GetComponentInChildren<BehaviourPuppet>();
        if (puppet == null)
            return;

        // Only lowers these multipliers, never raises them.
        puppet.unpinnedMuscleWeightMlp = Mathf.Min(puppet.unpinnedMuscleWeightMlp, 0.75f);
        puppet.regainPinSpeed = Mathf.Min(puppet.regainPinSpeed, 2f);
        puppet.getUpRegainPinSpeedMlp = Mathf.Min(puppet.getUpRegainPinSpeedMlp, 0.8f);
    }

    private void TryDodge(AIBrain brain, BehaviourBaseNav behaviour)
    {
        NavMeshAgent? agent = behaviour._navAgent;
        // SamplePosition and SetDestination below need the agent on the navmesh.
        if (agent == null || !agent.isOnNavMesh || Time.unscaledTime < GetDodgeReadyTime(brain))
            return;

        // The right hand is tried only if the left hand produced no dodge, and the cooldown starts
        // only when a destination was actually set.
        if (TryDodgeFromHand(brain, agent, Player.LeftHand, _leftHandVelocity) ||
            TryDodgeFromHand(brain, agent, Player.RightHand, _rightHandVelocity))
        {
            _nextDodgeTime[brain.GetInstanceID()] = Time.unscaledTime + DodgeCooldown;
        }
    }

    private float GetDodgeReadyTime(AIBrain brain)
    {
        // Brains never seen before get 0, so they can dodge at once.
        return _nextDodgeTime.TryGetValue(brain.GetInstanceID(), out float readyAt) ? readyAt : 0f;
    }

    private static bool TryDodgeFromHand(AIBrain brain, NavMeshAgent agent, Hand? hand, Vector3 handVelocity)
    {
        // Squared speed is compared with 3.5² = 12.25, avoiding a square root.
        if (hand == null || handVelocity.sqrMagnitude < (DodgeHandSpeed * DodgeHandSpeed))
            return false;

        // The hand must be within DodgeDistance of the enemy's root.
        if ((brain.transform.position - hand.transform.position).sqrMagnitude > DodgeDistance * DodgeDistance)
            return false;

        // Vertical motion is dropped, and the sideways direction is perpendicular to the
        // horizontal swing.
        Vector3 attackDirection = Vector3.ProjectOnPlane(handVelocity, Vector3.up).normalized;
        Vector3 sideDirection = Vector3.Cross(Vector3.up, attackDirection);
        // Instance ID parity fixes which side each NPC steps to relative to the swing.
        if ((brain.GetInstanceID() & 1) != 0)
            sideDirection = -sideDirection;

        // Example: 1.4 m sideways, snapped to the nearest navmesh point within 1.5 m in the
        // agent's areas; with no such point there is no dodge and no cooldown.
        Vector3 destination = brain.transform.position + (sideDirection * 1.4f);
        if (!NavMesh.SamplePosition(destination, out NavMeshHit hit, 1.5f, agent.areaMask))
            return false;

        return agent.SetDestination(hit.position);
    }

    private static void TryPickUpNearbyGun(AIBrain brain, Il2CppArrayBase<Grip> grips)
    {
        // The true argument includes inactive hands.
        Il2CppArrayBase<Hand> hands = brain.GetComponentsInChildren<Hand>(true);
        if (hands.Length == 0)
            return;

        for (int handIndex = 0; handIndex < hands.Length; handIndex++)
        {
            Hand hand = hands[handIndex];
            if (hand == null || hand.HasAttachedObject())
                continue;

            Grip? bestGrip = null;
            // Starts at 1.8² = 3.24, so only grips strictly closer than 1.8 m can win.
            float bestDistance = WeaponPickupDistance * WeaponPickupDistance;

            for (int gripIndex = 0; gripIndex < grips.Length; gripIndex++)
            {
                Grip grip = grips[gripIndex];
                // A grip qualifies only when no hands hold it and a Gun sits on it or a parent.
                if (grip == null || grip.HasAttachedHands() || grip.GetComponentInParent<Gun>() == null)
                    continue;

                float distance = (grip.transform.position - hand.transform.position).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestGrip = grip;
                }
            }

            // Returning after the first grab limits each brain to one pickup per scan.
            if (bestGrip != null)
            {
                bestGrip.OnGrabConfirm(hand, true);
                return;
            }
        }
    }
}
