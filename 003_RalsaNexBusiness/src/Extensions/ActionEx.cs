/*
 * Invokes a delegate taking zero to three arguments only when the delegate is not null, so callers
 * can raise optional callbacks without checking first.
 */
using System;

namespace RalsaNexBusiness.Extensions
{
    public static class ActionEx
    {
        public static void RaiseIfNotNull(this Action a)
        {
            // The delegate arrives as a parameter copy, so an event unsubscribed between this
            // check and the call cannot turn it null here.
            if (a != null)
                a();
        }

        public static void RaiseIfNotNull<T>(this Action<T> a, T t)
        {
            if (a != null)
                a(t);
        }

        public static void RaiseIfNotNull<T, T2>(this Action<T, T2> a, T t, T2 t2)
        {
            if (a != null)
                a(t, t2);
        }

        public static void RaiseIfNotNull<T, T2, T3>(this Action<T, T2, T3> a, T t, T2 t2, T3 t3)
        {
            if (a != null)
                a(t, t2, t3);
        }
    }
}
