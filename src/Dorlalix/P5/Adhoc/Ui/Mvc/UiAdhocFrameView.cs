/*
 * Gives the native frame window a managed view. Its visual item model comes from a GCHandle at
 * byte 88, visualizer changes go to FrameVisualizerOnChange, and visual data changes trigger
 * nothing.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using System;
using System.Runtime.InteropServices;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  public sealed class UiAdhocFrameView : IAdhocFrameView
  {
    private unsafe AdhocFrameWnd* wnd;

    public unsafe UiAdhocFrameView(AdhocFrameWnd* wnd) => this.wnd = wnd;

    public unsafe P5AdhocVisualItem GetModel()
    {
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 88)));
      return (P5AdhocVisualItem) handle.Target;
    }

    public unsafe void VisualizerOnChange() => Module1.FrameVisualizerOnChange(wnd);

    public void VisualDataOnChange()
    {
    }
  }
}
