// Stand-in for the game's ragdoll behaviour: plain values.
namespace Il2CppSLZ.Marrow.PuppetMasta;

public sealed class BehaviourPuppet : UnityEngine.MonoBehaviour
{
    public float unpinnedMuscleWeightMlp, regainPinSpeed, getUpRegainPinSpeedMlp;
}
