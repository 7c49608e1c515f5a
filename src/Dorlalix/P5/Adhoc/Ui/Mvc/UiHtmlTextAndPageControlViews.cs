/*
 * Provides two view adapters. The HTML text visualizer view returns the model behind the GCHandle
 * at byte 92 of its window and asks for cube-array data. The page control view returns its item
 * model from byte 88, sends selection changes to native code and ignores page add and remove
 * notices. It also maps a page to the view of the native window that shows the page's content.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;
using System;
using System.Runtime.InteropServices;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  public class UiHtmlTextVisualizerView : IHtmlTextVisualizerView
  {
    private unsafe AdhocHtmlTextVisualizerWnd* wnd;

    public unsafe UiHtmlTextVisualizerView(AdhocHtmlTextVisualizerWnd* wnd) => this.wnd = wnd;

    public virtual unsafe AdhocVisualizer GetModel()
    {
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 92)));
      return (AdhocVisualizer) handle.Target;
    }

    public virtual DataFormat GetDesiredFormat() => DataFormat.DATA_FORMAT_CUBE_ARRAY;
  }

  public sealed class UiAdhocPageControlView : IAdhocPageControlView
  {
    private unsafe AdhocPageControlWnd* wnd;

    public unsafe UiAdhocPageControlView(AdhocPageControlWnd* wnd) => this.wnd = wnd;

    public unsafe P5AdhocVisualItem GetModel()
    {
      // An item-level window keeps its model at byte 88, four bytes below the slot where
      // visualizer windows keep theirs.
      GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) wnd + 88)));
      return (P5AdhocVisualItem) handle.Target;
    }

    public unsafe void SelectedIndexOnChange() => Module1.PageControlSelectedIndexOnChange(wnd);

    public void PageOnAdd(P5AdhocPageControlPage page)
    {
    }

    public void PageOnRemove(P5AdhocPageControlPage page)
    {
    }

    /// <summary>
    /// Returns null when FindPageContentWnd finds no window for the page. Otherwise the view comes
    /// from the page window's handle at offset 84.
    /// </summary>
    public unsafe IAdhocVisualItemView GetPageContent(P5AdhocPageControlPage page)
    {
      AdhocVisualItemWnd* adhocVisualItemWnd = Module1.FindPageContentWnd(wnd, page);
      if (adhocVisualItemWnd != null)
      {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) adhocVisualItemWnd + 84)));
        return (IAdhocVisualItemView) handle.Target;
      }
      return (IAdhocVisualItemView) null;
    }
  }
}
