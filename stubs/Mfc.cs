// Stand-in for the MFC and BCG control bar library the windows derive from: module state,
// DllMain forwarding, the exception helpers, and the base-class work the windows call (HTML
// view, image list, tab window, control bar). It lets the module's own code run; it draws
// nothing.
using System;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HINSTANCE__
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CHtmlView
{
}

/// <summary>
/// The list's handle sits at 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CImageList
{
}

[StructLayout(LayoutKind.Sequential, Size = 96)]
internal struct CBCGPControlBar
{
}

[StructLayout(LayoutKind.Sequential, Size = 9556)]
internal struct CBCGPTabWnd
{
}

internal struct CCmdUI
{
  public int m_nCheck;
}

internal partial class Module1
{
  internal static int InternalDllMainAttached;
  internal static int RawDllMainAttached;
  private static int lastImageList;

  /// <summary>
  /// A library has no entry point.
  /// </summary>
  internal static int AfxIsModuleDll() => typeof(Module1).Assembly.EntryPoint == null ? 1 : 0;

  internal static unsafe HINSTANCE__* AfxGetInstanceHandleHelper() => (HINSTANCE__*) Marshal.GetHINSTANCE(typeof(Module1).Module);

  /// <summary>
  /// Both count the attaches (reason 1) not yet matched by a detach (reason 0).
  /// </summary>
  internal static unsafe int InternalDllMain(HINSTANCE__* instance, uint reason, int reserved) => CountDllMain(ref InternalDllMainAttached, reason);

  internal static unsafe int RawDllMain(HINSTANCE__* instance, uint reason, int reserved) => CountDllMain(ref RawDllMainAttached, reason);

  private static int CountDllMain(ref int attached, uint reason)
  {
    if (reason == 1U)
      Interlocked.Increment(ref attached);
    else if (reason == 0U)
      Interlocked.Decrement(ref attached);
    return 1;
  }

  internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

  internal static void AfxThrowInvalidArgException() => throw new ArgumentException();

  internal static void AfxThrowOleException(int hr) => throw new COMException(null, hr);

  internal static unsafe void DestroyHtmlView(CHtmlView* view) => DestroyWindowObject((CWnd*) view);

  internal static unsafe void CreateImageList(CImageList* list) => *(int*) ((byte*) list + 4) = Interlocked.Increment(ref lastImageList);

  internal static unsafe void DestroyImageList(CImageList* list) => *(int*) ((byte*) list + 4) = 0;

  internal static unsafe int TabWndOnCreate(CBCGPTabWnd* window, tagCREATESTRUCTW* create) => 0;

  internal static unsafe void TabWndOnSize(CBCGPTabWnd* window, uint type, int cx, int cy)
  {
  }

  internal static unsafe void ToggleControlBar(AdhocFrameBase* frame, CBCGPControlBar* bar) => ShowWindow((CWnd*) bar, IsWindowVisible((CWnd*) bar) != 0 ? 0 : 5);

  internal static unsafe void UpdateControlBarCmdUI(AdhocFrameBase* frame, CBCGPControlBar* bar, CCmdUI* commandUi) => commandUi->m_nCheck = IsWindowVisible((CWnd*) bar);
}
