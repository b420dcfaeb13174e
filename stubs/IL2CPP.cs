// Stand-in for Il2CppInterop.Runtime, which no registry here serves: the members of IL2CPP,
// Il2CppClassPointerStore<T> and Il2CppException that the proxies in src/ call, each doing its work on
// the stand-in runtime (StandInRuntime.cs) and its real unmanaged memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static Il2CppInterop.Runtime.Runtime.StandInRuntime;

namespace Il2CppInterop.Runtime
{
    public static class Il2CppClassPointerStore<T>
    {
        public static nint NativeClassPtr;
    }

    public class Il2CppException(string message) : Exception(message)
    {
        public static unsafe void RaiseExceptionIfNecessary(nint exception)
        {
            if (exception != 0)
                throw new Il2CppException(IL2CPP.Il2CppStringToManaged(*MessageSlot(exception)));
        }
    }

    public static unsafe class IL2CPP
    {
        public static nint GetIl2CppClass(string assemblyName, string namespaze, string className) => FindClass(assemblyName, namespaze, className);

        public static void il2cpp_runtime_class_init(nint klass)
        {
            NativeClass nativeClass = Target<NativeClass>(klass);
            lock (nativeClass)
            {
                if (nativeClass.Initialised)
                    return;
                nativeClass.Initialised = true;
                nativeClass.StaticInitialiser?.Invoke();
            }
        }

        public static nint GetIl2CppField(nint klass, string fieldName) => Target<NativeClass>(klass).Fields.GetValueOrDefault(fieldName);

        public static nint GetIl2CppMethodByToken(nint klass, int token) => Target<NativeClass>(klass).MethodsByToken.GetValueOrDefault(token);

        /// <summary>
        /// This stub allocates zeroed unmanaged memory of the declared size and writes the class
        /// pointer into the first word, where IL2CPP allocates on its garbage-collected heap.
        /// </summary>
        public static nint il2cpp_object_new(nint klass)
        {
            nint obj = (nint)NativeMemory.AllocZeroed((nuint)Target<NativeClass>(klass).Size);
            *(nint*)obj = klass;
            return obj;
        }

        /// <summary>
        /// This stub ignores param and always returns 0, where IL2CPP passes the arguments and
        /// returns the method's result object. A managed throw becomes a native exception object
        /// whose _message holds the text.
        /// </summary>
        public static nint il2cpp_runtime_invoke(nint method, nint obj, void** param, ref nint exc)
        {
            NativeMethod invoked = Target<NativeMethod>(method);
            Record(obj, invoked.FullName);
            try
            {
                invoked.Body(obj);
            }
            catch (Exception e)
            {
                exc = il2cpp_object_new(ExceptionClass);
                *MessageSlot(exc) = ManagedStringToIl2Cpp(e.Message);
            }
            return 0;
        }

        public static nint Il2CppObjectBaseToPtrNotNull(Il2CppSystem.Object obj) => obj?.Pointer ?? throw new NullReferenceException();

        public static nint Il2CppObjectBaseToPtr(Il2CppSystem.Object obj) => obj?.Pointer ?? 0;

        public static uint il2cpp_field_get_offset(nint field) => (uint)Target<NativeField>(field).Offset;

        /// <summary>
        /// This stub only stores the pointer, without the garbage-collector write barrier the real
        /// call performs.
        /// </summary>
        public static void il2cpp_gc_wbarrier_set_field(nint obj, nint targetAddress, nint value) => *(nint*)targetAddress = value;

        public static nint il2cpp_object_get_virtual_method(nint obj, nint method)
        {
            string name = Target<NativeMethod>(method).Name;
            for (NativeClass klass = Target<NativeClass>(*(nint*)obj); klass != null; klass = klass.Parent)
                if (klass.MethodsByName.TryGetValue(name, out nint found))
                    return found;
            return method;
        }

        public static void il2cpp_field_static_get_value(nint field, void* value) => *(nint*)value = Target<NativeField>(field).StaticValue;

        // A reference-typed static stores the pointer that it is handed.
        public static void il2cpp_field_static_set_value(nint field, void* value) => Target<NativeField>(field).StaticValue = (nint)value;

        // A native string: its header, then its length, then its UTF-16 characters.
        public static string Il2CppStringToManaged(nint il2CppString) =>
            il2CppString == 0 ? null : new string((char*)(il2CppString + HeaderSize + 4), 0, *(int*)(il2CppString + HeaderSize));

        public static nint ManagedStringToIl2Cpp(string str)
        {
            if (str == null)
                return 0;
            nint native = (nint)NativeMemory.AllocZeroed((nuint)(HeaderSize + 4 + 2 * str.Length));
            *(nint*)native = StringClass;
            *(int*)(native + HeaderSize) = str.Length;
            str.CopyTo(new Span<char>((void*)(native + HeaderSize + 4), str.Length));
            return native;
        }
    }
}
