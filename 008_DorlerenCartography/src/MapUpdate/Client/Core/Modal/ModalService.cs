/*
 * Shows modal overlays stacked on one WPF Grid: each NavigateTo disables the current children,
 * adds a ContentPresenter for the new content and pushes its back callback, and each GoBackward
 * closes the top overlay, then pops and runs the matching callback. Callbacks are stored untyped
 * as null, a cleanup-only Action, or a BackNavigationCallback with zero, one or two results, so a
 * caller must go back with the overload whose result types match what was pushed. The ICleanup
 * overloads wrap the callback so content.Cleanup runs after it.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Modal {
  
  public class ModalService : IModalService {
    public ModalService(Grid grid) {
      GAssert.ArgumentIsNotNull(() => grid, "grid");
      m_grid = grid;
    }

    public void NavigateTo(object content) {
      // A null callback is stored, so going back only closes the overlay.
      NavigateTo(content, null);
    }

    public void NavigateTo(ICleanup content) {
      // Any GoBackward overload may close content shown without a callback; each runs Cleanup.
      NavigateTo(content, (object) (Action) content.Cleanup);
    }

    public void NavigateTo(object content, BackNavigationCallback callback) {
      // The cast to object sends this to the private overload instead of back to this method.
      NavigateTo(content, (object) callback);
    }

    public void NavigateTo(ICleanup content, BackNavigationCallback callback) {
      // Cleanup runs after the caller's callback, also when that callback is null.
      NavigateTo((object) content, (BackNavigationCallback) (() => {
                            if(callback != null) callback();
                            content.Cleanup();
                          }));
    }

    public void NavigateTo<TResult>(object content, BackNavigationCallback<TResult> callback) {
      NavigateTo(content, (object) callback);
    }

    public void NavigateTo<TResult1, TResult2>(object content, BackNavigationCallback<TResult1, TResult2> callback) {
      NavigateTo(content, (object) callback);
    }

    public void NavigateTo<TResult>(ICleanup content, BackNavigationCallback<TResult> callback) {
      NavigateTo<TResult>((object) content, result => {
                            if(callback != null) callback(result);
                            content.Cleanup();
                          });
    }

    public void NavigateTo<TResult1, TResult2>(ICleanup content, BackNavigationCallback<TResult1, TResult2> callback) {
      NavigateTo<TResult1, TResult2>((object) content, (result1, result2) => {
                            if(callback != null) callback(result1, result2);
                            content.Cleanup();
                          });
    }

    public void GoBackward() {
      object callback = PopCallback();

      if(callback == null) 
        return;

      // The overlay is already closed and its entry popped by now, so a type mismatch throws
      // without restoring either.
      if(!(callback is BackNavigationCallback)) {
        string message = string.Format("Invalid back method called. Callback is of type {0}.", callback.GetType());
        throw new InvalidOperationException(message);
      }

      var method = (BackNavigationCallback) callback;
      method();  
    }

    public void GoBackward<TResult>(TResult result) {
      object callback = PopCallback();

      if(callback == null) 
        return;

      // TResult is inferred from the argument, so GoBackward(true) matches only a
      // BackNavigationCallback<bool>.
      if(!(callback is BackNavigationCallback<TResult>)) {
        string message = string.Format("Invalid back method called. Callback is of type {0}.", callback.GetType());
        throw new InvalidOperationException(message);
      }

      var method = (BackNavigationCallback<TResult>) callback;
      method(result);
    }

    public void GoBackward<TResult1, TResult2>(TResult1 result1, TResult2 result2) {
      object callback = PopCallback();

      if(callback == null) 
        return;

      if(!(callback is BackNavigationCallback<TResult1, TResult2>)) {
        string message = string.Format("Invalid back method called. Callback is of type {0}.", callback.GetType());
        throw new InvalidOperationException(message);
      }

      var method = (BackNavigationCallback<TResult1, TResult2>) callback;
      method(result1, result2);
    }

    /// <summary>
    /// Removes every entry without invoking any callback, cleanup Actions included, closing one
    /// overlay per entry.
    /// </summary>
    public void PopAll() {
      while(m_backFunctions.Count > 0) {
        m_backFunctions.Pop();
        CloseDialog();
      }
    }

    private void NavigateTo(object content, object callback) {
      // Every existing child, the base view included, is disabled so only the new overlay takes
      // input.
      foreach(UIElement child in m_grid.Children) {
        child.IsEnabled = false;
      }

      var presenter = new ContentPresenter();
      presenter.Content = content;
      m_grid.Children.Add(presenter);

      m_backFunctions.Push(callback);
    }

    /// <summary>
    /// Closes the top overlay and pops its callback, or null when there is none. A cleanup-only
    /// entry, pushed by NavigateTo(ICleanup), is run here whatever the GoBackward overload, and
    /// null is returned for it.
    /// </summary>
    private object PopCallback() {
      CloseDialog();

      if(m_backFunctions.Count == 0)
        return null;

      object callback = m_backFunctions.Pop();

      if(callback is Action) {
        ((Action) callback)();
        return null;
      }

      return callback;
    }

    private void CloseDialog() {
      int lastIndex = m_grid.Children.Count - 1;

      // Index 0 is the base content and is never removed; with only it present, nothing closes.
      if(lastIndex <= 0)
        return;

      m_grid.Children.RemoveAt(lastIndex);
      // Only the new top child is re-enabled: with base plus two overlays (3 children), index 2 is
      // removed and index 1 comes back, while the base stays disabled until that overlay closes
      // too.
      var lastChild = m_grid.Children[m_grid.Children.Count - 1];
      lastChild.IsEnabled = true;
    }

    private readonly Grid m_grid;
    /// <summary>
    /// A non-generic stack of object, so every callback shape fits in it.
    /// </summary>
    private readonly Stack m_backFunctions = new Stack();
  }

}
