/*
 * Keeps a set of registered IActivatable items with at most one active at a time through this
 * class: activating an item deactivates the previous one first, and items not added through
 * AddItem or AddItems are ignored.
 */
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Mvvm {
  public class Conductor {
    public IActivatable ActiveItem { get; private set; }

    public void AddItem(IActivatable item)
    {
      m_items.Add(item);
    }

    public void AddItems(params IActivatable[] items)
    {
      foreach(IActivatable item in items)
      {
        m_items.Add(item);
      }
    }

    public void ActivateItem(IActivatable item)
    {
      if(!m_items.Contains(item) || ReferenceEquals(item, ActiveItem))
        return;

      if(ActiveItem != null)
        ActiveItem.Deactivate();

      item.Activate();
      ActiveItem = item;
    }

    public void DeactivateItem(IActivatable item) 
    {
      // Checks the item's own IsActive rather than comparing with ActiveItem, then clears
      // ActiveItem.
      if(!m_items.Contains(item) || !item.IsActive) return;
      item.Deactivate();
      ActiveItem = null;
    }

    public void DeactivateActiveItem()
    {
      if(ActiveItem == null) return;

      ActiveItem.Deactivate();
      ActiveItem = null;
    }

    /// <summary>
    /// A HashSet, so adding an item twice has no effect.
    /// </summary>
    private readonly HashSet<IActivatable> m_items = new HashSet<IActivatable>();
  }
}
