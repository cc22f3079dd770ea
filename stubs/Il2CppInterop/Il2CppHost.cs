// Stand-in for a game's native IL2CPP runtime (the host program), which is not rebuilt here. It
// holds the native classes that Cpp2IlInjected's wrappers name, and keeps objects and strings
// in unmanaged memory: a header (class pointer, monitor), then pointer-sized field slots; a string
// holds its length and UTF-16 chars after the header. Classes, fields and methods are handles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Il2CppInterop.Runtime
{
    internal unsafe delegate void NativeMethodBody(IntPtr obj, void** args);

    internal static unsafe class Il2CppHost
    {
        private const string Image = "Ionic.Zip.Reduced.dll";
        private static readonly int Header = 2 * IntPtr.Size;
        private static readonly List<NativeClass> Classes = new List<NativeClass>();
        private static readonly IntPtr StringClass, ExceptionClass;

        internal sealed class NativeClass
        {
            internal string Assembly, Namespace, Name;
            internal string[] Fields;
            internal IntPtr[] FieldPointers;
            internal readonly List<NativeMethod> Methods = new List<NativeMethod>();
            internal IntPtr Pointer;

            internal IntPtr FindField(string name)
            {
                int i = Array.IndexOf(Fields, name);
                return i < 0 ? IntPtr.Zero : FieldPointers[i];
            }

            internal IntPtr FindMethod(string name, string returnType, string[] argTypes)
            {
                NativeMethod m = Methods.FirstOrDefault(x => x.Name == name && x.ReturnType == returnType && x.ArgTypes.SequenceEqual(argTypes));
                return m == null ? IntPtr.Zero : m.Pointer;
            }

            internal void AddMethod(string name, NativeMethodBody body, params string[] argTypes)
            {
                var m = new NativeMethod { Name = name, ReturnType = "System.Void", ArgTypes = argTypes, Body = body };
                m.Pointer = Handle(m);
                Methods.Add(m);
            }
        }

        internal sealed class NativeMethod
        {
            internal string Name, ReturnType;
            internal string[] ArgTypes;
            internal NativeMethodBody Body;
            internal IntPtr Pointer;
        }

        static Il2CppHost()
        {
            // System.Exception's .ctor(string) stores the message in _message, its first field.
            NativeMethodBody storeMessage = (obj, args) => *(IntPtr*)((byte*)obj + Header) = (IntPtr)args[0];
            NativeMethodBody leaveEmpty = (obj, args) => { };
            StringClass = Define("mscorlib.dll", "System", "String");
            // Exception gets only the _message slot here, so an exception object is the header
            // plus one pointer; the runtime class it imitates holds further fields, such as the
            // inner exception and the HResult.
            ExceptionClass = Define("mscorlib.dll", "System", "Exception", "_message");
            Class(ExceptionClass).AddMethod(".ctor", storeMessage, "System.String");
            Class(Define(Image, "Cpp2IlInjected", "AnalysisFailedException", "_message")).AddMethod(".ctor", storeMessage, "System.String");
            Class(Define(Image, "Cpp2IlInjected", "TokenAttribute", "Token")).AddMethod(".ctor", leaveEmpty);
            Class(Define(Image, "Cpp2IlInjected", "FieldOffsetAttribute", "Offset")).AddMethod(".ctor", leaveEmpty);
            Class(Define(Image, "Cpp2IlInjected", "MetadataOffsetAttribute", "Offset")).AddMethod(".ctor", leaveEmpty);
        }

        private static IntPtr Define(string assembly, string ns, string name, params string[] fields)
        {
            var c = new NativeClass { Assembly = assembly, Namespace = ns, Name = name, Fields = fields };
            // Each field takes one pointer-sized slot whatever its type, so field i sits at Header
            // + i * IntPtr.Size; IL2CPP lays fields out by the size of their types instead.
            c.FieldPointers = fields.Select((f, i) => Handle((uint)(Header + i * IntPtr.Size))).ToArray();
            c.Pointer = Handle(c);
            Classes.Add(c);
            return c.Pointer;
        }

        private static IntPtr Handle(object o)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(o));
        }

        internal static NativeClass Class(IntPtr klass)
        {
            return (NativeClass)GCHandle.FromIntPtr(klass).Target;
        }

        internal static NativeMethod Method(IntPtr method)
        {
            return (NativeMethod)GCHandle.FromIntPtr(method).Target;
        }

        internal static uint Field(IntPtr field)
        {
            return (uint)GCHandle.FromIntPtr(field).Target;
        }

        internal static IntPtr FindClass(string assembly, string ns, string name)
        {
            NativeClass c = Classes.FirstOrDefault(x => x.Assembly == assembly && x.Namespace == ns && x.Name == name);
            return c == null ? IntPtr.Zero : c.Pointer;
        }

        /// <summary>
        /// A zeroed object of klass, with extraBytes after its field slots.
        /// </summary>
        internal static IntPtr NewObject(IntPtr klass, int extraBytes)
        {
            var obj = (IntPtr)NativeMemory.AllocZeroed((nuint)(Header + Class(klass).Fields.Length * IntPtr.Size + extraBytes));
            *(IntPtr*)obj = klass;
            return obj;
        }

        internal static IntPtr NewString(string text)
        {
            IntPtr str = NewObject(StringClass, 4 + 2 * text.Length);
            *(int*)((byte*)str + Header) = text.Length;
            text.AsSpan().CopyTo(new Span<char>((byte*)str + Header + 4, text.Length));
            return str;
        }

        internal static string ReadString(IntPtr str)
        {
            return new string((char*)((byte*)str + Header + 4), 0, *(int*)((byte*)str + Header));
        }

        /// <summary>
        /// The string in the named field of obj, found through obj's class.
        /// </summary>
        internal static string ReadString(IntPtr obj, string fieldName)
        {
            IntPtr field = Class(*(IntPtr*)obj).FindField(fieldName);
            return IL2CPP.Il2CppStringToManaged(*(IntPtr*)((byte*)obj + Field(field)));
        }

        internal static IntPtr NewException(string message)
        {
            IntPtr exc = NewObject(ExceptionClass, 0);
            *(IntPtr*)((byte*)exc + Header) = NewString(message);
            return exc;
        }
    }
}
