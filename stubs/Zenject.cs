// Stand-in for Zenject's MonoInstaller as the game's proxies see it: built from a native pointer, with the
// InstallBindings that each installer overrides.
namespace Zenject
{
    public abstract class MonoInstaller(nint pointer) : Il2CppSystem.Object(pointer)
    {
        public abstract void InstallBindings();
    }
}
