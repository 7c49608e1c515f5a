/*
 * Wraps a native express report visualizer window as its view, returning the managed model kept
 * behind a GCHandle in the window and asking for cube-array data. AutoPointer passes its copy and
 * destroy steps to native helpers.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;
using System;
using System.Runtime.InteropServices;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  public class UiAdhocExpressReportVisualizerView : IAdhocExpressReportVisualizerView
  {
    private unsafe AdhocExpressReportVisualizerWnd* wnd;

    public unsafe UiAdhocExpressReportVisualizerView(AdhocExpressReportVisualizerWnd* wnd) => this.wnd = wnd;

    public virtual unsafe AdhocVisualizer GetModel()
    {
      // The handle sits at byte 92 of the window, the same offset where GetVisualizerModel reads a
      // visualizer's model.
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 92)));
      return (AdhocVisualizer) handle.Target;
    }

    public virtual DataFormat GetDesiredFormat() => DataFormat.DATA_FORMAT_CUBE_ARRAY;
  }
}

namespace ATL
{
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct AutoPointer
  {
    public static unsafe void CopyConstruct(AutoPointer* i, AutoPointer* p)
    {
      Module1.CopyAutoPointer(i, p);
    }

    public static unsafe void Destruct(AutoPointer* i)
    {
      Module1.DeleteAutoPointer(i);
    }
  }
}
