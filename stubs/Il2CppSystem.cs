// Stand-in for Il2CppSystem.Object, the managed base of every proxy: it holds the native object's pointer.
namespace Il2CppSystem
{
    public class Object(nint pointer)
    {
        internal readonly nint Pointer = pointer;
    }
}
