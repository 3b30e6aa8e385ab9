// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Xamarin runtime plumbing (only compiles: there is no JVM) and the framework resource ids.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { IntPtr Handle { get; } }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>Names the app's generated Resource class (Xamarin puts it on the app assembly).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public struct JValue { public JValue(IntPtr value) { } }

    /// <summary>
    /// Every call here does nothing and gives zero, false or null, whereas Mono.Android passes each
    /// call through JNI to the Java VM.
    /// </summary>
    public static class JNIEnv
    {
        public static IntPtr FindClass(string classname) => IntPtr.Zero;
        public static IntPtr FindClass(string className, ref IntPtr cachedJniClassHandle) => IntPtr.Zero;
        public static IntPtr GetObjectClass(IntPtr jobject) => IntPtr.Zero;
        public static IntPtr NewGlobalRef(IntPtr jobject) => IntPtr.Zero;
        public static void DeleteLocalRef(IntPtr jobject) { }
        public static void DeleteGlobalRef(IntPtr jobject) { }
        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => false;
        public static string GetClassNameFromInstance(IntPtr jobject) => null;
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr ToLocalJniHandle(IJavaObject value) => IntPtr.Zero;
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) { }
        public static IntPtr StartCreateInstance(string jniClassName, string jniCtorSignature, params JValue[] constructorParameters) => IntPtr.Zero;
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters) { }
    }

    /// <summary>
    /// The delegate comes back unchanged, whereas Mono.Android wraps it with exception handling for
    /// calls coming from Java.
    /// </summary>
    public static class JNINativeWrapper { public static Delegate CreateDelegate(Delegate dlg) => dlg; }

    public static class TypeManager
    {
        public static void RegisterType(string java_class, Type t) { }
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups) { }
        public static string LookupTypeMapping(string[] mappings, string javaType) => null;
    }

    public static class Extensions
    {
        /// <summary>
        /// An instance of another type gives null here, whereas Mono.Android's JavaCast throws
        /// InvalidCastException.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => instance as TResult;
    }
}

namespace Android
{
    /// <summary>Framework resource ids (android.R); the host builds the framework layouts in code.</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002, Empty = 0x01020004, List = 0x0102000a, Tabs = 0x01020013, Text1 = 0x01020014, Text2 = 0x01020015, Title = 0x01020016;
        }
        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003, SimpleListItem2 = 0x01090004, SimpleListItemChecked = 0x01090005,
                SimpleSpinnerItem = 0x01090008, SimpleSpinnerDropDownItem = 0x01090009, SimpleDropDownItem1Line = 0x0109000a,
                SimpleListItemSingleChoice = 0x0109000f, SimpleListItemMultipleChoice = 0x01090010;
        }
        public sealed class String
        {
            public const int Cancel = 0x01040000, No = 0x01040009, Ok = 0x0104000a, Yes = 0x01040013;
        }
        public sealed class Color
        {
            public const int White = 0x0106000b, Black = 0x0106000c, Transparent = 0x0106000d;
        }
    }
}
