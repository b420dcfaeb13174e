/*
 * Wraps a native class whose two string settings are static fields, so the values are shared
 * across the runtime rather than stored per instance. The static constructor resolves the class
 * and field handles and runs class init, so the static values exist before the first read. The
 * string properties convert between native and managed strings on every access.
 */
using System;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppSystem;

namespace ST.Save.Installer
{
    public class SavePathSettings : Il2CppSystem.Object
    {
        private static readonly nint SaveDirectoryPathFieldPtr;

        private static readonly nint PlayerSettingsPathFieldPtr;

        private static readonly nint ConstructorMethodPtr;

        /// <summary>
        /// The class pointer is set before the handles are looked up, because each lookup depends
        /// on it.
        /// </summary>
        static SavePathSettings()
        {
            Il2CppClassPointerStore<SavePathSettings>.NativeClassPtr = IL2CPP.GetIl2CppClass("ST.Save.Installer.dll", "ST.Save.Installer", "SavePathSettings");
            IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<SavePathSettings>.NativeClassPtr);
            SaveDirectoryPathFieldPtr = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<SavePathSettings>.NativeClassPtr, "SaveDirectoryPath");
            PlayerSettingsPathFieldPtr = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<SavePathSettings>.NativeClassPtr, "PlayerSettingsPath");
            ConstructorMethodPtr = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<SavePathSettings>.NativeClassPtr, 100663301);
        }

        public SavePathSettings(nint pointer) : base(pointer)
        {
        }

        /// <summary>
        /// Allocates a native object and runs its native constructor; a native exception is
        /// rethrown as a managed one.
        /// </summary>
        public unsafe SavePathSettings() : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<SavePathSettings>.NativeClassPtr))
        {
            nint exception = default;
            IL2CPP.il2cpp_runtime_invoke(ConstructorMethodPtr, IL2CPP.Il2CppObjectBaseToPtrNotNull(this), null, ref exception);
            Il2CppException.RaiseExceptionIfNecessary(exception);
        }

        public static unsafe string SaveDirectoryPath
        {
            get
            {
                nint value;
                // Copies the static field's native string pointer into a local, then converts it,
                // so each read returns a new managed string.
                IL2CPP.il2cpp_field_static_get_value(SaveDirectoryPathFieldPtr, &value);
                return IL2CPP.Il2CppStringToManaged(value);
            }
            set
            {
                // Converts the managed string to a native string before handing it to the
                // runtime's static field setter.
                IL2CPP.il2cpp_field_static_set_value(SaveDirectoryPathFieldPtr, (void*)IL2CPP.ManagedStringToIl2Cpp(value));
            }
        }

        public static unsafe string PlayerSettingsPath
        {
            get
            {
                nint value;
                IL2CPP.il2cpp_field_static_get_value(PlayerSettingsPathFieldPtr, &value);
                return IL2CPP.Il2CppStringToManaged(value);
            }
            set
            {
                IL2CPP.il2cpp_field_static_set_value(PlayerSettingsPathFieldPtr, (void*)IL2CPP.ManagedStringToIl2Cpp(value));
            }
        }
    }
}
