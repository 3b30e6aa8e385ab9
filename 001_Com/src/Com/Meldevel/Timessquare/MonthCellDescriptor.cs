// Stand-in for the binding of the Java class com.meldevel.timessquare.MonthCellDescriptor (one day
// cell of the calendar), which the generated MonthView.cs names but the binding does not contain.
// Only what MonthView uses: the type, wrapped from a Java handle.
using System;
using Android.Runtime;

namespace Com.Meldevel.Timessquare {
    [Register("com/meldevel/timessquare/MonthCellDescriptor", DoNotGenerateAcw=true)]
    public class MonthCellDescriptor : Java.Lang.Object {

        protected MonthCellDescriptor(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        { }
    }
}
