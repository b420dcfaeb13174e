/*
 * Wraps a native IL2CPP installer with two object-reference fields and one int field, and exposes
 * its native constructor and binding step. The static constructor runs once and caches the class
 * pointer, then the field handles and method handles. Every accessor and call after that relies on
 * those cached handles. Reference fields are read as raw pointers and wrapped on demand, and they
 * are written through the GC write barrier. The int field is read and written straight in native
 * memory. Calls run through il2cpp_runtime_invoke, and native exceptions are turned into managed
 * ones.
 */
using System;
using ST.Items.Database;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppSystem;
using Zenject;
using ST.Stage.FrameworksAndDrivers.Repository;

namespace ST.Save.Installer
{
    public class SaveManagerProjectInstaller : MonoInstaller
    {
        private static readonly nint AllStagePositionManagerFieldPtr;

        private static readonly nint RawItemDatabaseFieldPtr;

        private static readonly nint ItemShortcutLengthFieldPtr;

        private static readonly nint InstallBindingsMethodPtr;

        private static readonly nint ConstructorMethodPtr;

        /// <summary>
        /// The class pointer must be set first because every lookup below takes it as input. Class
        /// init runs before any field access so the native static state is ready.
        /// </summary>
        static SaveManagerProjectInstaller()
        {
            Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr = IL2CPP.GetIl2CppClass("ST.Save.Installer.dll", "ST.Save.Installer", "SaveManagerProjectInstaller");
            IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr);
            AllStagePositionManagerFieldPtr = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr, "_allStagePositionManager");
            RawItemDatabaseFieldPtr = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr, "rawItemDatabase");
            ItemShortcutLengthFieldPtr = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr, "_itemShortcutLength");
            InstallBindingsMethodPtr = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr, 100663299);
            ConstructorMethodPtr = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr, 100663300);
        }

        /// <summary>
        /// Wraps an already existing native object; no native constructor runs.
        /// </summary>
        public SaveManagerProjectInstaller(nint pointer) : base(pointer)
        {
        }

        /// <summary>
        /// Allocates the native object, then invokes its native constructor on that pointer. If the
        /// constructor throws natively, the exception is raised here and the wrapper is not
        /// returned.
        /// </summary>
        public unsafe SaveManagerProjectInstaller() : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<SaveManagerProjectInstaller>.NativeClassPtr))
        {
            nint exception = default;
            IL2CPP.il2cpp_runtime_invoke(ConstructorMethodPtr, IL2CPP.Il2CppObjectBaseToPtrNotNull(this), null, ref exception);
            Il2CppException.RaiseExceptionIfNecessary(exception);
        }

        public unsafe AllStagePositionManager _allStagePositionManager
        {
            get
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                nint value = *(nint*)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(AllStagePositionManagerFieldPtr));
                // A zero pointer maps to null; otherwise a fresh wrapper is created on each get.
                return value == 0 ? null : new AllStagePositionManager(value);
            }
            set
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                nint address = (nint)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(AllStagePositionManagerFieldPtr));
                // The write barrier keeps the native GC aware of the stored reference.
                IL2CPP.il2cpp_gc_wbarrier_set_field(self, address, IL2CPP.Il2CppObjectBaseToPtr(value));
            }
        }

        public unsafe RawItemDatabase rawItemDatabase
        {
            get
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                nint value = *(nint*)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(RawItemDatabaseFieldPtr));
                // As with the other reference field, each read builds a new wrapper, and a zero
                // pointer gives null.
                return value == 0 ? null : new RawItemDatabase(value);
            }
            set
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                nint address = (nint)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(RawItemDatabaseFieldPtr));
                // Goes through the write barrier because the field holds a managed reference.
                IL2CPP.il2cpp_gc_wbarrier_set_field(self, address, IL2CPP.Il2CppObjectBaseToPtr(value));
            }
        }

        public unsafe int _itemShortcutLength
        {
            get
            {
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                // The int is read directly from the object's memory, so there is no null case and
                // no wrapper.
                return *(int*)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(ItemShortcutLengthFieldPtr));
            }
            set
            {
                // A plain value store is enough here because an int holds no reference for the GC
                // to track.
                nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                *(int*)((byte*)self + (int)IL2CPP.il2cpp_field_get_offset(ItemShortcutLengthFieldPtr)) = value;
            }
        }

        public override unsafe void InstallBindings()
        {
            nint self = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
            // Looks up the virtual override for the runtime class of this object before invoking
            // it.
            nint method = IL2CPP.il2cpp_object_get_virtual_method(self, InstallBindingsMethodPtr);
            nint exception = default;
            IL2CPP.il2cpp_runtime_invoke(method, self, null, ref exception);
            Il2CppException.RaiseExceptionIfNecessary(exception);
        }
    }
}
