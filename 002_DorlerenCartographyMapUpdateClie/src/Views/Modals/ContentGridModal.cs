using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views.Modals
{
    /// <summary>
    /// Shows screens (help, settings) over the main content as stacked children of the content
    /// grid, each with the callback run when it is closed. Unlike ModalService, the grid starts
    /// empty, so its first child is an overlay too and is removed when closed.
    /// </summary>
    public class ContentGridModal
    {
        private readonly Grid m_grid;
        private readonly Stack m_backFunctions = new Stack();

        public ContentGridModal(Grid grid)
        {
            GAssert.ArgumentIsNotNull(() => grid, "grid");
            m_grid = grid;
        }

        /// <summary>
        /// Disables what is beneath, so only the new screen takes input.
        /// </summary>
        public void NavigateTo(object content, BackNavigationCallback callback)
        {
            foreach (UIElement child in m_grid.Children)
            {
                child.IsEnabled = false;
            }

            var presenter = new ContentPresenter();
            presenter.Content = content;
            m_grid.Children.Add(presenter);

            m_backFunctions.Push(callback);
        }

        /// <summary>
        /// Closes the top screen and runs its callback; does nothing when none is open.
        /// </summary>
        public void GoBackward()
        {
            if (m_backFunctions.Count == 0)
            {
                return;
            }

            CloseTop();

            var callback = (BackNavigationCallback)m_backFunctions.Pop();
            if (callback != null)
            {
                callback();
            }
        }

        private void CloseTop()
        {
            int lastIndex = m_grid.Children.Count - 1;
            if (lastIndex < 0)
            {
                return;
            }

            m_grid.Children.RemoveAt(lastIndex);

            if (m_grid.Children.Count > 0)
            {
                m_grid.Children[m_grid.Children.Count - 1].IsEnabled = true;
            }
        }
    }
}
