using System;

namespace RalsaNexBusiness.Extensions
{
    public static class DisposableEx
    {
        public static R GetDispose<D, R>(this D d, Func<D, R> f) where D : IDisposable
        {
            // get the value out of the function and dispose it
            using (d)
                return f(d);
        }

        public static void DoDispose<D>(this D d, Action<D> a) where D : IDisposable
        {
            using (d)
                a(d);
        }
    }
}
