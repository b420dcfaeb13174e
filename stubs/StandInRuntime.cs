// Stand-in for the host, the game's native IL2CPP runtime, which can't run here; it rebuilds no IL2CPP.
// Classes, fields and methods are handles to small records; objects and strings are blocks of real
// unmanaged memory whose header holds their class. The game's classes are declared before the first
// lookup, as the game loads them before any mod runs, and a caller can declare one more, such as a
// native subclass that overrides a method. Each method that runs is recorded with the object it ran on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Il2CppInterop.Runtime.Runtime
{
    public static class StandInRuntime
    {
        internal sealed class NativeClass(string fullName, NativeClass parent, int size)
        {
            internal readonly string FullName = fullName;
            internal readonly NativeClass Parent = parent;
            internal readonly int Size = size;
            internal readonly Dictionary<string, nint> Fields = [];
            internal readonly Dictionary<int, nint> MethodsByToken = [];
            internal readonly Dictionary<string, nint> MethodsByName = [];
            internal Action StaticInitialiser;
            internal bool Initialised;
        }

        internal sealed class NativeField(int offset)
        {
            internal readonly int Offset = offset;
            internal nint StaticValue;
        }

        internal sealed record NativeMethod(string Name, string FullName, Action<nint> Body);

        // A native object starts with its class pointer and a monitor word.
        internal const int HeaderSize = 16;
        static readonly Dictionary<string, nint> classes = [];
        static readonly ConcurrentQueue<(nint Object, string Method)> runs = new();
        internal static readonly nint StringClass, ExceptionClass;

        static StandInRuntime()
        {
            Action<nint> none = _ => { };
            const string image = "ST.Save.Installer.dll", ns = "ST.Save.Installer";
            StringClass = DeclareClass("mscorlib.dll", "System", "String", 0, [], []);
            ExceptionClass = DeclareClass("mscorlib.dll", "System", "Exception", 0, ["_message"], []);
            DeclareClass(image, ns, "LoadDisplayInstaller", 0, ["_loadSlotFactory", "_loadMenu"], [],
                ("InstallBindings", 100663297, none), (".ctor", 100663298, none));
            DeclareClass(image, ns, "SaveManagerProjectInstaller", 0, ["_allStagePositionManager", "rawItemDatabase", "_itemShortcutLength"], [],
                ("InstallBindings", 100663299, none), (".ctor", 100663300, none));
            NativeClass settings = Target<NativeClass>(DeclareClass(image, ns, "SavePathSettings", 0, [], ["SaveDirectoryPath", "PlayerSettingsPath"],
                (".ctor", 100663301, none)));
            settings.StaticInitialiser = () =>
            {
                string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ST", "Save");
                Target<NativeField>(settings.Fields["SaveDirectoryPath"]).StaticValue = IL2CPP.ManagedStringToIl2Cpp(directory);
                Target<NativeField>(settings.Fields["PlayerSettingsPath"]).StaticValue = IL2CPP.ManagedStringToIl2Cpp(Path.Combine(directory, "PlayerSettings.json"));
            };
            foreach ((string otherNs, string name) in new[] { ("ST.Save.Frameworks_Drivers", "LoadSlotFactory"), ("ST.Save.Frameworks_Drivers", "LoadMenu"),
                ("ST.Items.Database", "RawItemDatabase"), ("ST.Stage.FrameworksAndDrivers.Repository", "AllStagePositionManager") })
                DeclareClass(otherNs + ".dll", otherNs, name, 0, [], []);
        }

        /// <summary>
        /// Declares a native class: its instance fields are laid out after its parent's, each one pointer wide.
        /// </summary>
        public static nint DeclareClass(string image, string ns, string name, nint parent, string[] fields, string[] staticFields,
            params (string Name, int Token, Action<nint> Body)[] methods)
        {
            NativeClass parentClass = parent == 0 ? null : Target<NativeClass>(parent);
            int offset = parentClass?.Size ?? HeaderSize;
            var declared = new NativeClass($"{ns}.{name}", parentClass, offset + IntPtr.Size * fields.Length);
            foreach (string field in fields)
            {
                declared.Fields[field] = Handle(new NativeField(offset));
                offset += IntPtr.Size;
            }
            foreach (string field in staticFields)
                declared.Fields[field] = Handle(new NativeField(-1));
            foreach ((string methodName, int token, Action<nint> body) in methods)
                declared.MethodsByToken[token] = declared.MethodsByName[methodName] = Handle(new NativeMethod(methodName, $"{declared.FullName}::{methodName}", body));
            nint pointer = Handle(declared);
            lock (classes)
                classes[$"{image}/{ns}.{name}"] = pointer;
            return pointer;
        }

        /// <summary>
        /// The native methods that ran on the object, in order, each as Namespace.Class::Method.
        /// </summary>
        public static string[] MethodsRunOn(nint obj) => runs.Where(run => run.Object == obj).Select(run => run.Method).ToArray();

        internal static void Record(nint obj, string method) => runs.Enqueue((obj, method));

        internal static nint FindClass(string image, string ns, string name)
        {
            lock (classes)
                return classes.GetValueOrDefault($"{image}/{ns}.{name}");
        }

        internal static unsafe nint* MessageSlot(nint exception) =>
            (nint*)(exception + Target<NativeField>(Target<NativeClass>(ExceptionClass).Fields["_message"]).Offset);

        internal static T Target<T>(nint handle) => (T)GCHandle.FromIntPtr(handle).Target;

        static nint Handle(object target) => GCHandle.ToIntPtr(GCHandle.Alloc(target));
    }
}
