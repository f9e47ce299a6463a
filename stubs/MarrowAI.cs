// Stand-in for the game's enemy brain and behaviour: plain values.
using UnityEngine.AI;

namespace Il2CppSLZ.Marrow.AI;

public sealed class AIBrain : UnityEngine.MonoBehaviour
{
    public bool isDead;
    public BehaviourBaseNav behaviour;
}

public sealed class BehaviourBaseNav : UnityEngine.MonoBehaviour
{
    public float roamSpeed, roamAngSpeed, agroedSpeed, agroedAngSpeed, aiTickFreq;
    public bool enableThrowAttack;
    public float throwMinRange, throwMaxRange, throwVelocity, throwCooldown, gunRange, accuracy;
    public int burstSize;
    public NavMeshAgent _navAgent;
}
