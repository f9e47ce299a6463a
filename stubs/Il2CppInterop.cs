// Stand-in for Il2CppInterop's array wrapper, over a managed array.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public sealed class Il2CppArrayBase<T>(T[] items)
{
    public int Length => items.Length;
    public T this[int index] => items[index];
}
