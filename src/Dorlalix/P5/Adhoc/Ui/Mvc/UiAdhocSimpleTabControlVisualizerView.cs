/*
 * Connects a native tab control visualizer window to IAdhocSimpleTabControlVisualizerView.
 * GetModel follows the GCHandle at byte 92 of the window, selection changes go to
 * TabControlSelectedIndexOnChange, the desired data shape is always table, and RefreshData leaves
 * the window untouched.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using System;
using System.Runtime.InteropServices;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  public class UiAdhocSimpleTabControlVisualizerView : IAdhocSimpleTabControlVisualizerView
  {
    private unsafe AdhocTabControlVisualizerWnd* wnd;

    public unsafe UiAdhocSimpleTabControlVisualizerView(AdhocTabControlVisualizerWnd* wnd) => this.wnd = wnd;

    public virtual unsafe AdhocVisualizer GetModel()
    {
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 92)));
      return (AdhocVisualizer) handle.Target;
    }

    public virtual unsafe void SelectedIndexOnChange() => Module1.TabControlSelectedIndexOnChange(wnd);

    public virtual void RefreshData(Dorlalix.P5.Adhoc.Kernel.Intf.IData data)
    {
    }

    public virtual Dorlalix.P5.Adhoc.Kernel.Intf.DataFormat GetDesiredFormat()
    {
      return Dorlalix.P5.Adhoc.Kernel.Intf.DataFormat.DATA_FORMAT_TABLE;
    }
  }
}
