/*
 * Contract for modal navigation. NavigateTo shows content, with or without a callback, and
 * GoBackward and PopAll are the matching exits. Every NavigateTo form exists both for a plain
 * object and for an MvvmLight ICleanup instance.
 */
using GalaSoft.MvvmLight;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Modal
{
    public delegate void BackNavigationCallback();
    /// <summary>
    /// Callback arities line up with GoBackward's zero, one or two results; contravariance lets a
    /// callback written for a base type accept a derived result.
    /// </summary>
    public delegate void BackNavigationCallback<in TResult>(TResult result);
    public delegate void BackNavigationCallback<in TResult1, in TResult2>(TResult1 result1, TResult2 result2);

    public interface IModalService
    {
        void NavigateTo(object content);
        void NavigateTo(ICleanup content);
        void NavigateTo(object content, BackNavigationCallback callback);
        void NavigateTo(ICleanup content, BackNavigationCallback callback);
        void NavigateTo<TResult>(object content, BackNavigationCallback<TResult> callback);
        void NavigateTo<TResult1, TResult2>(object content, BackNavigationCallback<TResult1, TResult2> callback);
        void NavigateTo<TResult>(ICleanup content, BackNavigationCallback<TResult> callback);
        void NavigateTo<TResult1, TResult2>(ICleanup content, BackNavigationCallback<TResult1, TResult2> callback);

        void GoBackward();
        void GoBackward<TResult>(TResult result);
        void GoBackward<TResult1, TResult2>(TResult1 result1, TResult2 result2);
        void PopAll();
    }
}
