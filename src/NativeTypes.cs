using System.Runtime.InteropServices;

// Item windows: view handle 84, model 88, controller 92, container 96, owner 100, shown flag 104.
[StructLayout(LayoutKind.Sequential, Size = 108)]
internal struct AdhocVisualItemWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 108)]
internal struct AdhocContainerWnd
{
}

/// <summary>
/// Hosted visualizer window 112, simple button 116.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 248)]
public struct AdhocFrameWnd
{
}

/// <summary>
/// A second handle to its P5AdhocStackPanel at 108.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 112)]
public struct AdhocStackPanelWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 108)]
public struct AdhocGridWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 108)]
public struct AdhocPageControlWnd
{
}

/// <summary>
/// Root item window 112, report window 116.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 124)]
public struct AdhocViewWnd
{
}

/// <summary>
/// Image list 24, its own window handle 32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 132)]
internal struct AdhocSimpleButton
{
}

// Visualizer windows: view handle 88, model 92, controller 96, frame 100; children from 104.
[StructLayout(LayoutKind.Sequential, Size = 104)]
internal struct AdhocVisualizerWnd
{
}

/// <summary>
/// Combo box child 104.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 192)]
public struct AdhocComboBoxVisualizerWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 352)]
public struct AdhocExpressReportVisualizerWnd
{
}

/// <summary>
/// Flash window child 104, flash vars builder 188.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 196)]
public struct AdhocFlashMapVisualizerWnd
{
}

/// <summary>
/// Tab control child 104.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 192)]
public struct AdhocTabControlVisualizerWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 104)]
public struct AdhocTableVisualizerWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 104)]
public struct AdhocProceduralReportVisualizerWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 104)]
public struct AdhocFusionChartVisualizerWnd
{
}

/// <summary>
/// HTML view child 104.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 192)]
public struct AdhocHtmlTextVisualizerWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct AdhocHtmlWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct AdhocFlashWnd
{
}

/// <summary>
/// A shared string block at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocFlashVarsBuilder
{
}

// The report: its window (report handle 9556, report view handle 9560, current view window 9568) and UI frame (control bar 2280).
[StructLayout(LayoutKind.Sequential, Size = 9576)]
public struct AdhocReportWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 2280)]
internal struct AdhocFrameBase
{
}

[StructLayout(LayoutKind.Sequential, Size = 2376)]
internal struct AdhocReportUi
{
}

// Factories and their registries (data 0, count 4, capacity 8, grow step 12); a factory holds its function table at 0.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IAdhocViewFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IAdhocVisualizerWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocFrameWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocStackPanelWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocComboBoxVisualizerWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocExpressReportVisualizerWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocFlashMapVisualizerWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocProceduralReportVisualizerWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocTabControlVisualizerWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AdhocTableVisualizerWndFactory
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct AdhocViewFactoryHolder
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct AdhocVisualizerWndFactoryHolder
{
}

// GC handle slots, 4 bytes each.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootString
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootAdhocFrame
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootComboBoxVisualizer
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootExpressReportVisualizer
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootAppObject
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootItemView
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootItemObject
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootVisualizerView
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCRootVisualizerObject
{
}

// The GUI thread's window and its workers (function table 0; a work item holder keeps its handle at 4).
[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct GuiThreadWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct GuiThreadWorker
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct GuiThreadWorkItemHolder
{
}

// Module statics and helpers.
/// <summary>
/// Module-is-DLL flag 0, instance 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct PostDllMain
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct PostRawDllMain
{
}

/// <summary>
/// Owns flag 0, TemporaryDirectory* 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct AdhocResourcesDirectory
{
}

/// <summary>
/// Its path as a BSTR at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct TemporaryDirectory
{
}

namespace ATL
{
  [StructLayout(LayoutKind.Sequential, Size = 16)]
  internal struct ViewFactoryArray
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 16)]
  internal struct VisualizerWndFactoryArray
  {
  }
}
