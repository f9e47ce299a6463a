// Stand-in for BoneLib: the player's hands, which the host sets.
using Il2CppSLZ.Marrow;

namespace BoneLib;

public static class Player
{
    public static Hand LeftHand { get; set; }
    public static Hand RightHand { get; set; }
}
