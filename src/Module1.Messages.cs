/// <summary>
/// The module's message maps, each built once: item windows, frames (based on the item map) and
/// the report window; the frame's button and the report window's layout.
/// </summary>
internal partial class Module1
{
  private static unsafe AFX_MSGMAP* itemMessageMap;
  private static unsafe AFX_MSGMAP* frameMessageMap;
  private static unsafe AFX_MSGMAP* reportMessageMap;

  internal static unsafe AFX_MSGMAP* GetVisualItemMessageMap()
  {
    if (itemMessageMap == null)
      itemMessageMap = NewMessageMap(null, new AFX_MSGMAP_ENTRY(0x14U, 0U, AfxSig.EraseBackground, (delegate*<AdhocVisualItemWnd*, CDC*, int>) &EraseItemBackground));
    return itemMessageMap;
  }

  internal static unsafe AFX_MSGMAP* GetFrameMessageMap()
  {
    if (frameMessageMap == null)
      frameMessageMap = NewMessageMap(GetVisualItemMessageMap(), new AFX_MSGMAP_ENTRY(0x111U, 0U, AfxSig.Command, (delegate*<AdhocFrameWnd*, uint, int, int>) &FrameOnCommand), new AFX_MSGMAP_ENTRY(0x200U, 0U, AfxSig.MouseMove, (delegate*<AdhocFrameWnd*, uint, CPoint, void>) &FrameOnMouseMove), new AFX_MSGMAP_ENTRY(0x2A3U, 0U, AfxSig.Void, (delegate*<AdhocFrameWnd*, void>) &FrameOnMouseLeave));
    return frameMessageMap;
  }

  internal static unsafe AFX_MSGMAP* GetReportMessageMap()
  {
    if (reportMessageMap == null)
      reportMessageMap = NewMessageMap(null, new AFX_MSGMAP_ENTRY(1U, 0U, AfxSig.Create, (delegate*<AdhocReportWnd*, tagCREATESTRUCTW*, int>) &OnCreate), new AFX_MSGMAP_ENTRY(5U, 0U, AfxSig.Size, (delegate*<AdhocReportWnd*, uint, int, int, void>) &OnSize));
    return reportMessageMap;
  }

  internal static unsafe void ShowButton(AdhocSimpleButton* button) => ShowWindow((CWnd*) button, 5);

  internal static unsafe void HideButton(AdhocSimpleButton* button) => ShowWindow((CWnd*) button, 0);

  /// <summary>
  /// The current view window fills the report window's client area.
  /// </summary>
  internal static unsafe void AdjustViewLayout(AdhocReportWnd* report)
  {
    AdhocViewWnd* view = GetCurrentView(report);
    if (view == null)
      return;
    CRect area;
    GetClientRect((HWND__*) *(int*) ((byte*) report + 32), (tagRECT*) &area);
    SetPosition((AdhocVisualItemWnd*) view, area);
  }
}
