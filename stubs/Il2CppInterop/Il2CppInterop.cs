// Stand-in for the Il2CppInterop runtime library and the generated Il2CppSystem classes, which no
// registry serves. It has only the members that Cpp2IlInjected calls, and hands the native
// work to the stand-in host in Il2CppHost.cs.
using System;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Common.Attributes
{
    /// <summary>
    /// How many callers the generator found for a member; information only.
    /// </summary>
    public class CallerCountAttribute : Attribute
    {
        public CallerCountAttribute(int count)
        {
        }
    }
}

// Namespaces that the wrappers import; each needs one type to exist.
namespace Il2CppInterop.Runtime.Attributes
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>
    /// A managed wrapper over a native object.
    /// </summary>
    public class Il2CppObjectBase
    {
        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
        }

        public IntPtr Pointer { get; }
    }
}

namespace Il2CppSystem
{
    public class Exception : Il2CppObjectBase
    {
        public Exception(IntPtr pointer)
            : base(pointer)
        {
        }
    }

    public class Attribute : Il2CppObjectBase
    {
        public Attribute(IntPtr pointer)
            : base(pointer)
        {
        }
    }
}

namespace Il2CppInterop.Runtime
{
    /// <summary>
    /// The native class of the wrapper type T.
    /// </summary>
    public static class Il2CppClassPointerStore<T>
    {
        public static IntPtr NativeClassPtr;
    }

    /// <summary>
    /// A native exception rethrown in managed code, carrying the native _message.
    /// </summary>
    public class Il2CppException : Exception
    {
        public Il2CppException(IntPtr exception)
            : base(Il2CppHost.ReadString(exception, "_message"))
        {
        }

        public static void RaiseExceptionIfNecessary(IntPtr returnedException)
        {
            if (returnedException != IntPtr.Zero)
            {
                throw new Il2CppException(returnedException);
            }
        }
    }

    /// <summary>
    /// The native IL2CPP calls. Unknown classes, fields and methods give IntPtr.Zero.
    /// </summary>
    public static unsafe class IL2CPP
    {
        public static IntPtr GetIl2CppClass(string assemblyName, string namespaceName, string className)
        {
            return Il2CppHost.FindClass(assemblyName, namespaceName, className);
        }

        public static IntPtr GetIl2CppField(IntPtr clazz, string fieldName)
        {
            return clazz == IntPtr.Zero ? IntPtr.Zero : Il2CppHost.Class(clazz).FindField(fieldName);
        }

        public static IntPtr GetIl2CppMethod(IntPtr clazz, bool isGeneric, string methodName, string returnTypeName, params string[] argTypes)
        {
            return clazz == IntPtr.Zero ? IntPtr.Zero : Il2CppHost.Class(clazz).FindMethod(methodName, returnTypeName, argTypes);
        }

        public static string RenderTypeName<T>()
        {
            return typeof(T).FullName;
        }

        public static void il2cpp_runtime_class_init(IntPtr klass)
        {
        }

        public static IntPtr il2cpp_object_new(IntPtr klass)
        {
            return klass == IntPtr.Zero ? IntPtr.Zero : Il2CppHost.NewObject(klass, 0);
        }

        /// <summary>
        /// Runs method on obj; a zero method or object, or a failing body, sets exc to a native
        /// exception.
        /// </summary>
        public static IntPtr il2cpp_runtime_invoke(IntPtr method, IntPtr obj, void** param, ref IntPtr exc)
        {
            if (method == IntPtr.Zero || obj == IntPtr.Zero)
            {
                exc = Il2CppHost.NewException(method == IntPtr.Zero ? "No such method" : "Method invoked on a null object");
                return IntPtr.Zero;
            }
            Il2CppHost.Method(method).Body(obj, param);
            return IntPtr.Zero;
        }

        public static uint il2cpp_field_get_offset(IntPtr field)
        {
            return field == IntPtr.Zero ? 0 : Il2CppHost.Field(field);
        }

        public static void il2cpp_gc_wbarrier_set_field(IntPtr obj, IntPtr targetAddress, IntPtr value)
        {
            *(IntPtr*)targetAddress = value;
        }

        public static IntPtr ManagedStringToIl2Cpp(string str)
        {
            return str == null ? IntPtr.Zero : Il2CppHost.NewString(str);
        }

        public static string Il2CppStringToManaged(IntPtr il2CppString)
        {
            return il2CppString == IntPtr.Zero ? null : Il2CppHost.ReadString(il2CppString);
        }

        public static IntPtr Il2CppObjectBaseToPtrNotNull(Il2CppObjectBase obj)
        {
            if (obj == null)
            {
                throw new NullReferenceException();
            }
            return obj.Pointer;
        }
    }
}
