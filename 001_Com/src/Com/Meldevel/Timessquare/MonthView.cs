/*
 * Exposes the Java calendar month view class com/meldevel/timessquare/MonthView to C# as a
 * LinearLayout subclass, and bridges its Listener callback in both directions. The Java class
 * handle is looked up by name and cached, then reported as the threshold class so that base calls
 * resolve against the Java type. IListenerInvoker wraps a Java object that implements Listener and
 * forwards HandleClick into Java through a cached method ID, while its static n_ handler carries
 * Java calls back into a managed IListener. IListenerImplementor is a managed listener that turns
 * each click into an EventHandler call, with the clicked cell in EventArgs.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;
using Object = Java.Lang.Object;

namespace Com.Meldevel.Timessquare {
    [Register("com/meldevel/timessquare/MonthView", DoNotGenerateAcw=true)]
    public class MonthView : LinearLayout {
        /// <summary>
        /// Cache for the Java class handle, filled by FindClass through the ref argument when
        /// class_ref is read.
        /// </summary>
        internal static IntPtr java_class_handle;

        /// <summary>
        /// Wraps an existing Java instance by its handle; transfer tells whether this wrapper takes
        /// over the JNI reference.
        /// </summary>
        protected MonthView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        { }

        internal static IntPtr class_ref {
            get {
                return JNIEnv.FindClass("com/meldevel/timessquare/MonthView", ref java_class_handle);
            }
        }

        protected override IntPtr ThresholdClass {
            get { return MonthView.class_ref; }
        }

        protected override global::System.Type ThresholdType {
            get { return typeof (MonthView); }
        }

        static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_;

        static IntPtr id_create_Landroid_view_ViewGroup_Landroid_view_LayoutInflater_Ljava_text_DateFormat_Lcom_meldevel_timessquare_MonthView_Listener_Ljava_util_Calendar_;

        [Register ("com/meldevel/timessquare/MonthView$Listener", DoNotGenerateAcw=true)]
        internal class IListenerInvoker : Object, MonthView.IListener {
            /// <summary>
            /// Global reference to the runtime class of the wrapped object, taken in the
            /// constructor and released in Dispose, and used for method ID lookups.
            /// </summary>
            IntPtr class_ref;

            static Delegate cb_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_;
            /// <summary>
            /// Method ID for handleClick, zero until the first HandleClick call looks it up from
            /// class_ref.
            /// </summary>
            IntPtr id_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_;

            public IListenerInvoker(IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
            {
                // GetObjectClass returns a local reference, so it is promoted to a global one that
                // outlives this call, and the local one is freed at once.
                IntPtr local_ref_0 = JNIEnv.GetObjectClass (Handle);
                class_ref = JNIEnv.NewGlobalRef (local_ref_0);
                JNIEnv.DeleteLocalRef (local_ref_0);
            }

            protected override IntPtr ThresholdClass {
                get { return class_ref; }
            }

            protected override global::System.Type ThresholdType {
                get { return typeof (IListenerInvoker); }
            }

            public static MonthView.IListener GetObject (IntPtr handle, JniHandleOwnership transfer)
            {
                return Object.GetObject<MonthView.IListener> (handle, transfer);
            }

            static IntPtr Validate (IntPtr handle)
            {
                // Rejects handles whose object is not a Listener, so a mismatched Java object
                // fails here with InvalidCastException rather than at its first method call.
                if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                    throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                                JNIEnv.GetClassNameFromInstance (handle), "com.meldevel.timessquare.MonthView.Listener"));
                return handle;
            }

            protected override void Dispose (bool disposing)
            {
                if (this.class_ref != IntPtr.Zero)
                    JNIEnv.DeleteGlobalRef (this.class_ref);
                // Zeroing after release keeps a second Dispose call from deleting the same global
                // reference twice.
                this.class_ref = IntPtr.Zero;
                base.Dispose (disposing);
            }

            public void HandleClick (Com.Meldevel.Timessquare.MonthCellDescriptor p0)
            {
                if (id_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_ == IntPtr.Zero)
                    id_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_ = JNIEnv.GetMethodID (class_ref, "handleClick", "(Lcom/meldevel/timessquare/MonthCellDescriptor;)V");
                // The argument travels as a local JNI reference owned by this method, so it is
                // deleted right after the call returns.
                IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
                JNIEnv.CallVoidMethod (Handle, id_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_, new JValue (native_p0));
                JNIEnv.DeleteLocalRef (native_p0);
            }

            static Delegate GetHandleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_Handler ()
            {
                // The delegate is built once and kept in a static field, so every request returns
                // the same native callback.
                if (cb_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_ == null)
                    cb_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_HandleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_);
                return cb_handleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_;
            }

            /// <summary>
            /// Entry point for Java calling handleClick on a managed listener; both handles are
            /// mapped to managed objects without taking ownership, since the references belong to
            /// the caller.
            /// </summary>
            static void n_HandleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                Com.Meldevel.Timessquare.MonthView.IListener __this = global::Java.Lang.Object.GetObject<Com.Meldevel.Timessquare.MonthView.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
                Com.Meldevel.Timessquare.MonthCellDescriptor p0 = global::Java.Lang.Object.GetObject<Com.Meldevel.Timessquare.MonthCellDescriptor> (native_p0, JniHandleOwnership.DoNotTransfer);
                __this.HandleClick (p0);
            }

            static IntPtr java_class_ref = JNIEnv.FindClass ("com/meldevel/timessquare/MonthView$Listener");
        }
            
        [Register ("com/meldevel/timessquare/MonthView$Listener", "", "Com.Meldevel.Timessquare.MonthView/IListenerInvoker")]
        public interface IListener : IJavaObject {

            /// <summary>
            /// The third argument names the connector method that supplies the native callback for
            /// this Java method.
            /// </summary>
            [Register ("handleClick", "(Lcom/meldevel/timessquare/MonthCellDescriptor;)V", "GetHandleClick_Lcom_meldevel_timessquare_MonthCellDescriptor_Handler:Com.Meldevel.Timessquare.MonthView/IListenerInvoker, Android-Times-Square")] 
            void HandleClick (Com.Meldevel.Timessquare.MonthCellDescriptor p0);

        }

        /// <summary>
        /// Carries the clicked cell from a Listener callback to EventHandler subscribers.
        /// </summary>
        public class EventArgs : global::System.EventArgs {
            public EventArgs (Com.Meldevel.Timessquare.MonthCellDescriptor p0)
            {
                this.p0 = p0;
            }

            Com.Meldevel.Timessquare.MonthCellDescriptor p0;
            public Com.Meldevel.Timessquare.MonthCellDescriptor P0 {
                get { return p0; }
            }
        }

        [global::Android.Runtime.Register ("mono/com/meldevel/timessquare/MonthView_ListenerImplementor")]
        internal sealed class IListenerImplementor : global::Java.Lang.Object, IListener {
            object sender;

            /// <summary>
            /// Creates the Java peer in two steps, starting the no-argument instance and finishing
            /// it once the managed object exists; sender is kept to be passed on each handler call.
            /// </summary>
            public IListenerImplementor (object sender)
                : base (
                    global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/meldevel/timessquare/MonthView_ListenerImplementor", "()V"), 
                    JniHandleOwnership.TransferLocalRef)
            {
                global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
                this.sender = sender;
            }

            public global::System.EventHandler<Com.Meldevel.Timessquare.MonthView.EventArgs> Handler;

            public void HandleClick (Com.Meldevel.Timessquare.MonthCellDescriptor p0)
            {
                // Copying the delegate first means a subscriber removed between the null check and
                // the call cannot cause a call through null.
                var __h = Handler;
                if (__h != null)
                    __h (sender, new Com.Meldevel.Timessquare.MonthView.EventArgs (p0));
            }

            /// <summary>
            /// Returns true when no handler is attached to the given implementor.
            /// </summary>
            internal static bool __IsEmpty (IListenerImplementor value)
            {
                return value.Handler == null;
            }
        }
    }
}
