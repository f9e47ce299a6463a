// Stand-in for the game's hands, grips and guns: a grab attaches a hand to a grip.
using UnityEngine;

namespace Il2CppSLZ.Marrow;

public sealed class Hand : MonoBehaviour
{
    internal Grip AttachedGrip { get; set; }

    public bool HasAttachedObject() => AttachedGrip != null;
}

public sealed class Grip : MonoBehaviour
{
    private readonly List<Hand> _attachedHands = new();

    public bool HasAttachedHands() => _attachedHands.Count > 0;

    public void OnGrabConfirm(Hand hand, bool isInstant)
    {
        _attachedHands.Add(hand);
        hand.AttachedGrip = this;
    }
}

public sealed class Gun : MonoBehaviour { }
