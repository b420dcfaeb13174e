using System;
using System.IO;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using ST.Items.Database;
using ST.Save.Frameworks_Drivers;
using ST.Stage.FrameworksAndDrivers.Repository;
using Xunit;
using Zenject;

namespace ST.Save.Installer.Tests
{
    public unsafe class ProxyTests
    {
        const string Image = "ST.Save.Installer.dll", Ns = "ST.Save.Installer";

        static nint Ptr(Il2CppSystem.Object obj) => IL2CPP.Il2CppObjectBaseToPtr(obj);

        /// <summary>
        /// The chain is class, then field handle, then offset, then address. On 64-bit, instance
        /// fields start after the 16-byte header, so the second LoadDisplayInstaller field,
        /// _loadMenu, sits at obj + 24.
        /// </summary>
        static nint* Slot(nint obj, string klass, string field) =>
            (nint*)(obj + (int)IL2CPP.il2cpp_field_get_offset(IL2CPP.GetIl2CppField(IL2CPP.GetIl2CppClass(Image, Ns, klass), field)));

        static nint NewNative(string ns, string name) => IL2CPP.il2cpp_object_new(IL2CPP.GetIl2CppClass(ns + ".dll", ns, name));

        static MonoInstaller Wrap(string installerClass, nint obj) =>
            installerClass == "LoadDisplayInstaller" ? new LoadDisplayInstaller(obj) : new SaveManagerProjectInstaller(obj);

        [Theory]
        [InlineData("LoadDisplayInstaller")]
        [InlineData("SaveManagerProjectInstaller")]
        public void New_makes_a_native_object_and_runs_its_constructor_then_InstallBindings_runs_on_it(string installerClass)
        {
            MonoInstaller installer = installerClass == "LoadDisplayInstaller" ? new LoadDisplayInstaller() : new SaveManagerProjectInstaller();
            nint obj = Ptr(installer);
            // A native object's first word is its class pointer, so this checks that the object
            // came from the installer's own class.
            Assert.Equal(IL2CPP.GetIl2CppClass(Image, Ns, installerClass), *(nint*)obj);
            // A second proxy over the same pointer still logs its run against that pointer,
            // because the log follows the native object and not the managed wrapper.
            Wrap(installerClass, obj).InstallBindings();
            Assert.Equal([$"{Ns}.{installerClass}::.ctor", $"{Ns}.{installerClass}::InstallBindings"], StandInRuntime.MethodsRunOn(obj));
        }

        [Fact]
        public void LoadDisplayInstaller_fields_are_read_and_written_in_place()
        {
            var installer = new LoadDisplayInstaller();
            nint obj = Ptr(installer), factory = NewNative("ST.Save.Frameworks_Drivers", "LoadSlotFactory");
            Assert.Null(installer._loadSlotFactory);
            Assert.Null(installer._loadMenu);
            installer._loadSlotFactory = new LoadSlotFactory(factory);
            *Slot(obj, "LoadDisplayInstaller", "_loadMenu") = NewNative("ST.Save.Frameworks_Drivers", "LoadMenu");
            Assert.Equal(factory, *Slot(obj, "LoadDisplayInstaller", "_loadSlotFactory"));
            Assert.Equal(*Slot(obj, "LoadDisplayInstaller", "_loadMenu"), Ptr(new LoadDisplayInstaller(obj)._loadMenu));
            // Each read wraps the stored pointer in a new proxy, so two reads give different
            // managed objects that hold the same pointer.
            Assert.NotSame(installer._loadSlotFactory, installer._loadSlotFactory);
            // Writing null stores 0 in the slot, reading 0 gives null, and the neighbouring field
            // keeps its pointer.
            installer._loadMenu = null;
            Assert.Equal(0, *Slot(obj, "LoadDisplayInstaller", "_loadMenu"));
            Assert.Null(installer._loadMenu);
            Assert.Equal(factory, Ptr(installer._loadSlotFactory));
        }

        [Fact]
        public void SaveManagerProjectInstaller_fields_are_read_and_written_in_place()
        {
            var installer = new SaveManagerProjectInstaller();
            nint obj = Ptr(installer), positions = NewNative("ST.Stage.FrameworksAndDrivers.Repository", "AllStagePositionManager");
            Assert.Null(installer._allStagePositionManager);
            Assert.Null(installer.rawItemDatabase);
            Assert.Equal(0, installer._itemShortcutLength);
            installer._allStagePositionManager = new AllStagePositionManager(positions);
            installer.rawItemDatabase = new RawItemDatabase(NewNative("ST.Items.Database", "RawItemDatabase"));
            installer._itemShortcutLength = 8;
            Assert.Equal(positions, *Slot(obj, "SaveManagerProjectInstaller", "_allStagePositionManager"));
            Assert.Equal(*Slot(obj, "SaveManagerProjectInstaller", "rawItemDatabase"), Ptr(new SaveManagerProjectInstaller(obj).rawItemDatabase));
            // The int field occupies the first 4 bytes of its pointer-wide slot, read here through
            // an int pointer.
            Assert.Equal(8, *(int*)Slot(obj, "SaveManagerProjectInstaller", "_itemShortcutLength"));
            *(int*)Slot(obj, "SaveManagerProjectInstaller", "_itemShortcutLength") = 5;
            // A raw write to memory is visible through the proxy, so the value lives only in
            // native memory and not in the wrapper.
            Assert.Equal(5, installer._itemShortcutLength);
            installer.rawItemDatabase = null;
            Assert.Equal(0, *Slot(obj, "SaveManagerProjectInstaller", "rawItemDatabase"));
            Assert.Null(installer.rawItemDatabase);
            Assert.Equal(positions, Ptr(installer._allStagePositionManager));
        }

        [Theory]
        [InlineData("LoadDisplayInstaller")]
        [InlineData("SaveManagerProjectInstaller")]
        public void InstallBindings_runs_a_native_override_and_rethrows_its_exception(string installerClass)
        {
            // The subclass's InstallBindings throws. il2cpp_object_get_virtual_method searches by
            // name from the object's class up through its parents, so this override is found
            // before the base method.
            nint subclass = StandInRuntime.DeclareClass("Mod.dll", "Mod", "Failing" + installerClass, IL2CPP.GetIl2CppClass(Image, Ns, installerClass), [], [],
                ("InstallBindings", 0, _ => throw new InvalidOperationException("no bindings")));
            nint obj = IL2CPP.il2cpp_object_new(subclass);
            Assert.Equal("no bindings", Assert.Throws<Il2CppException>(Wrap(installerClass, obj).InstallBindings).Message);
            Assert.Equal(["Mod.Failing" + installerClass + "::InstallBindings"], StandInRuntime.MethodsRunOn(obj));
        }

        [Fact]
        public void SavePathSettings_paths_start_as_the_native_initialiser_set_them_and_then_read_what_was_set()
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ST", "Save");
            Assert.Equal(directory, SavePathSettings.SaveDirectoryPath);
            Assert.Equal(Path.Combine(directory, "PlayerSettings.json"), SavePathSettings.PlayerSettingsPath);
            // Constructing an instance logs its .ctor against the new pointer and does not touch
            // the static paths.
            nint obj = Ptr(new SavePathSettings());
            Assert.Equal(["ST.Save.Installer.SavePathSettings::.ctor"], StandInRuntime.MethodsRunOn(obj));
            // Each setter changes only its own static field, and null is stored as 0 and read back
            // as null.
            SavePathSettings.SaveDirectoryPath = "saves";
            Assert.Equal("saves", SavePathSettings.SaveDirectoryPath);
            Assert.Equal(Path.Combine(directory, "PlayerSettings.json"), SavePathSettings.PlayerSettingsPath);
            SavePathSettings.PlayerSettingsPath = null;
            Assert.Null(SavePathSettings.PlayerSettingsPath);
            Assert.Equal("saves", SavePathSettings.SaveDirectoryPath);
        }
    }
}
