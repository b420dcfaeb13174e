// Stand-ins for the game's other proxies that src/ uses: each is only built from a native pointer.
namespace ST.Save.Frameworks_Drivers
{
    public class LoadSlotFactory(nint pointer) : Il2CppSystem.Object(pointer);

    public class LoadMenu(nint pointer) : Il2CppSystem.Object(pointer);
}

namespace ST.Items.Database
{
    public class RawItemDatabase(nint pointer) : Il2CppSystem.Object(pointer);
}

namespace ST.Stage.FrameworksAndDrivers.Repository
{
    public class AllStagePositionManager(nint pointer) : Il2CppSystem.Object(pointer);
}
