/*
 * Adapts a native combo box visualizer window to the IAdhocComboVisualizerView interface. The
 * model comes back from a GCHandle stored in the window, selection changes go to native code, and
 * the view asks for table-shaped data.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;
using System;
using System.Runtime.InteropServices;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  public class UiAdhocComboVisualizerView : IAdhocComboVisualizerView
  {
    private unsafe AdhocComboBoxVisualizerWnd* wnd;

    public unsafe UiAdhocComboVisualizerView(AdhocComboBoxVisualizerWnd* wnd) => this.wnd = wnd;

    public virtual unsafe AdhocVisualizer GetModel()
    {
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 92)));
      return (AdhocVisualizer) handle.Target;
    }

    public virtual unsafe void SelectedIndexOnChange() => Module1.ComboBoxSelectedIndexOnChange(wnd);

    public virtual void RefreshData(IData data)
    {
    }

    public virtual DataFormat GetDesiredFormat() => DataFormat.DATA_FORMAT_TABLE;
  }
}
