/*
 * Wraps a native IL2CPP installer object so managed code can create it, read and write its two
 * reference fields, and run its binding step. Every member works through the native object pointer
 * held by the base wrapper. The static constructor resolves the class, field and method handles
 * once, and all later members depend on those handles being set. Field accessors find each field's
 * address by adding the runtime-reported offset to the object pointer. Method calls go through
 * il2cpp_runtime_invoke, and any native exception is rethrown on the managed side.
 */
using System;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppSystem;
using Zenject;
using ST.Save.Frameworks_Drivers;

namespace ST.Save.Installer
{
    public class LoadDisplayInstaller : MonoInstaller
    {
        private static readonly nint LoadSlotFactoryFieldPtr;

        private static readonly nint LoadMenuFieldPtr;

        private static readonly nint InstallBindingsMethodPtr;

        private static readonly nint ConstructorMethodPtr;

        /// <summary>
        /// Order matters: the class pointer must be stored before the field and method lookups use
        /// it. Class init also runs the native static initializer before any member touches the
        /// class.
        /// </summary>
        static LoadDisplayInstaller()
        {
            Il2CppClassPointerStore<LoadDisplayInstaller>.NativeClassPtr = IL2CPP.GetIl2CppClass("ST.Save.Installer.dll", "ST.Save.Installer", "LoadDisplayInstaller");
            IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<LoadDisplayInstaller>.NativeClassPtr);
            LoadSlotFactoryFieldPtr = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<LoadDisplayInstaller>.NativeClassPtr, "_loadSlotFactory");
            LoadMenuFieldPtr = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<LoadDisplayInstaller>.NativeClassPtr, "_loadMenu");
            InstallBindingsMethodPtr = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<LoadDisplayInstaller>.NativeClassPtr, 100663297);
            ConstructorMethodPtr = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<LoadDisplayInstaller>.NativeClassPtr, 100663298);
        }

        /// <summary>
        /// Wraps an existing native object without running its native constructor.
        /// </summary>
        public LoadDisplayInstaller(nint pointer) : base(pointer)
        {
        }

        /// <summary>
        /// Allocates a new native object first, then runs the native constructor on it, so the
        /// object is fully built before the wrapper is returned.
        /// </summary>
        public unsafe LoadDisplayInstaller() : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<LoadDisplayInstaller>.NativeClassPtr))
        {
            nint exception = default;
            IL2CPP.il2cpp_runtime_invoke(ConstructorMethodPtr, IL2CPP.Il2CppObjectBaseToPtrNotNull(this), null, ref exception);
            Il2CppException.RaiseExceptionIfNecessary(exception);
        }

        public unsafe LoadSlotFactory _loadSlotFactory
        {
            get
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                // Reads the raw object pointer stored at the field offset; zero means the native
                // field holds null.
                nint value = *(nint*)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(LoadSlotFactoryFieldPtr));
                // A new wrapper is built on every read, so two reads of the same field give
                // distinct managed objects that wrap the same native object.
                return value == 0 ? null : new LoadSlotFactory(value);
            }
            set
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                nint address = (nint)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(LoadSlotFactoryFieldPtr));
                // Stores through the GC write barrier so the native collector tracks the new
                // reference.
                IL2CPP.il2cpp_gc_wbarrier_set_field(self, address, IL2CPP.Il2CppObjectBaseToPtr(value));
            }
        }

        public unsafe LoadMenu _loadMenu
        {
            get
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                nint value = *(nint*)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(LoadMenuFieldPtr));
                return value == 0 ? null : new LoadMenu(value);
            }
            set
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                nint address = (nint)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(LoadMenuFieldPtr));
                IL2CPP.il2cpp_gc_wbarrier_set_field(self, address, IL2CPP.Il2CppObjectBaseToPtr(value));
            }
        }

        public override unsafe void InstallBindings()
        {
            nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
            // Resolves the override for the object's actual native class, so a native subclass's
            // InstallBindings runs instead of only this class's slot.
            nint method = IL2CPP.il2cpp_object_get_virtual_method(self, InstallBindingsMethodPtr);
            nint exception = default;
            IL2CPP.il2cpp_runtime_invoke(method, self, null, ref exception);
            Il2CppException.RaiseExceptionIfNecessary(exception);
        }
    }
}
