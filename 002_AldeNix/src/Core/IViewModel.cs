/*
 * Declares three events a view model raises for its view to handle.
 */
using System;

namespace AldeNix.Core
{
    public interface IViewModel
    {
        event Action Finish;
        event Action<int> FinishActivity;
        event Action<string, bool> Toaster;
    }
}
