/*
 * Exposes a native flash map visualizer window as IAdhocFlashMapVisualizerView, getting its model
 * through the GCHandle kept at byte 92 of the window and always asking for table data.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;
using System;
using System.Runtime.InteropServices;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  public class UiAdhocFlashMapVisualizerView : IAdhocFlashMapVisualizerView
  {
    private unsafe AdhocFlashMapVisualizerWnd* wnd;

    public unsafe UiAdhocFlashMapVisualizerView(AdhocFlashMapVisualizerWnd* wnd) => this.wnd = wnd;

    public virtual unsafe AdhocVisualizer GetModel()
    {
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 92)));
      return (AdhocVisualizer) handle.Target;
    }

    public virtual void RefreshData(IData data)
    {
    }

    public virtual DataFormat GetDesiredFormat()
    {
      return DataFormat.DATA_FORMAT_TABLE;
    }
  }
}
