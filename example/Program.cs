// The library's start: mod code as it runs inside the game, here on the stand-in runtime in stubs/.
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using ST.Items.Database;
using ST.Save.Frameworks_Drivers;
using ST.Save.Installer;
using ST.Stage.FrameworksAndDrivers.Repository;

// Both arguments are required: args[0] is the save folder, and args[1] must parse as an int.
// Otherwise the usage text goes to stderr and the process exits with 1.
if (args.Length < 2 || !int.TryParse(args[1], out int itemShortcutLength))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <save folder> <item shortcut length>");
    return 1;
}

Console.WriteLine($"save paths as the game set them: {SavePathSettings.SaveDirectoryPath} | {SavePathSettings.PlayerSettingsPath}");
string settingsFile = Path.GetFileName(SavePathSettings.PlayerSettingsPath);
// GetFullPath resolves a relative folder against the current directory, so the printed paths are
// always absolute.
SavePathSettings.SaveDirectoryPath = Path.GetFullPath(args[0]);
SavePathSettings.PlayerSettingsPath = Path.Combine(SavePathSettings.SaveDirectoryPath, settingsFile);
Console.WriteLine($"save paths redirected:           {SavePathSettings.SaveDirectoryPath} | {SavePathSettings.PlayerSettingsPath}");

var loadDisplay = new LoadDisplayInstaller();
// A freshly built installer's reference fields read as null, which Show prints as "null".
Console.WriteLine($"LoadDisplayInstaller unset: _loadSlotFactory={Show(loadDisplay._loadSlotFactory)} _loadMenu={Show(loadDisplay._loadMenu)}");
// New allocates a zeroed native object of the matching class without running any constructor, and
// the proxy wraps its pointer; the installer field then holds that pointer.
loadDisplay._loadSlotFactory = new LoadSlotFactory(New("ST.Save.Frameworks_Drivers", "LoadSlotFactory"));
loadDisplay._loadMenu = new LoadMenu(New("ST.Save.Frameworks_Drivers", "LoadMenu"));
Console.WriteLine($"LoadDisplayInstaller set:   _loadSlotFactory={Show(loadDisplay._loadSlotFactory)} _loadMenu={Show(loadDisplay._loadMenu)}");

var saveManager = new SaveManagerProjectInstaller();
Console.WriteLine($"SaveManagerProjectInstaller unset: _allStagePositionManager={Show(saveManager._allStagePositionManager)} rawItemDatabase={Show(saveManager.rawItemDatabase)} _itemShortcutLength={saveManager._itemShortcutLength}");
saveManager._allStagePositionManager = new AllStagePositionManager(New("ST.Stage.FrameworksAndDrivers.Repository", "AllStagePositionManager"));
saveManager.rawItemDatabase = new RawItemDatabase(New("ST.Items.Database", "RawItemDatabase"));
// The int is passed through unchecked, so zero or negative values are stored as given.
saveManager._itemShortcutLength = itemShortcutLength;
Console.WriteLine($"SaveManagerProjectInstaller set:   _allStagePositionManager={Show(saveManager._allStagePositionManager)} rawItemDatabase={Show(saveManager.rawItemDatabase)} _itemShortcutLength={saveManager._itemShortcutLength}");

foreach (Zenject.MonoInstaller installer in new Zenject.MonoInstaller[] { loadDisplay, saveManager })
{
    installer.InstallBindings();
    Console.WriteLine($"ran natively on {Show(installer)}: {string.Join(", ", StandInRuntime.MethodsRunOn(IL2CPP.Il2CppObjectBaseToPtr(installer)))}");
}
return 0;

static nint New(string ns, string name) => IL2CPP.il2cpp_object_new(IL2CPP.GetIl2CppClass(ns + ".dll", ns, name));

// Shows a proxy as its native address in hex, or "null" when there is no proxy.
static string Show(Il2CppSystem.Object obj) => obj == null ? "null" : $"0x{IL2CPP.Il2CppObjectBaseToPtr(obj):x}";
