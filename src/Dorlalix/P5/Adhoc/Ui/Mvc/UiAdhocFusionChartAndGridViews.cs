/*
 * Holds two view adapters over native windows. The fusion chart view reads its visualizer model
 * from the GCHandle at byte 92 and asks for table data. The grid view reads its item model at byte
 * 88 and accepts add and remove notices for items, rows and columns without acting on them. It
 * finds a child item's view by locating the child's native window and following the view handle
 * that window keeps.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;
using System;
using System.Runtime.InteropServices;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  public class UiAdhocFusionChartVisualizerView : IAdhocFusionChartVisualizerView
  {
    private unsafe AdhocFusionChartVisualizerWnd* wnd;

    public unsafe UiAdhocFusionChartVisualizerView(AdhocFusionChartVisualizerWnd* wnd) => this.wnd = wnd;

    public virtual unsafe AdhocVisualizer GetModel()
    {
      // GCHandle.FromIntPtr throws if the slot still holds zero, so the window must store its
      // model handle before this is called.
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 92)));
      return (AdhocVisualizer) handle.Target;
    }

    public virtual DataFormat GetDesiredFormat() => DataFormat.DATA_FORMAT_TABLE;
  }

  public sealed class UiAdhocGridView : IAdhocGridView
  {
    private unsafe AdhocGridWnd* wnd;

    public unsafe UiAdhocGridView(AdhocGridWnd* wnd) => this.wnd = wnd;

    public unsafe P5AdhocVisualItem GetModel()
    {
      // Byte 88 is the same slot that GetItemModel reads on an item window.
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 88)));
      return (P5AdhocVisualItem) handle.Target;
    }

    public void ItemOnAdd(P5AdhocVisualItem item)
    {
    }

    public void ItemOnRemove(P5AdhocVisualItem item)
    {
    }

    public void RowOnAdd(P5AdhocRowDefinition row)
    {
    }

    public void RowOnRemove(P5AdhocRowDefinition row)
    {
    }

    public void ColumnOnAdd(P5AdhocColumnDefinition column)
    {
    }

    public void ColumnOnRemove(P5AdhocColumnDefinition column)
    {
    }

    /// <summary>
    /// The native window for the item model is found through FindGridItemWnd. Its view is read at
    /// offset 84 with no null check, so the item must belong to this grid.
    /// </summary>
    public unsafe IAdhocVisualItemView GetItemView(P5AdhocVisualItem itemModel)
    {
      AdhocVisualItemWnd* visualItemWnd = Module1.FindGridItemWnd(wnd, itemModel);
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) visualItemWnd + 84)));
      return(IAdhocVisualItemView) handle.Target;
    }
  }
}
