/*
 * Checks how the frame, report and item windows react to Win32 messages and command calls. A frame
 * window is built over a table visualizer, and messages sent through Native.Send must reach the
 * RecordingController or change child-window visibility. Report windows must fit their current
 * view to a new size, and the report UI must toggle and check its control bar. Item windows must
 * keep their own shown flag, container and position apart from the real window state.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Xunit;
using static Module1;

public unsafe class MessageTests
{
  /// <summary>
  /// xUnit builds a new class instance for each test, so every test starts with an empty Refreshed
  /// list.
  /// </summary>
  private readonly RecordingController controller = new RecordingController();

  private AdhocFrameWnd* Frame() => (AdhocFrameWnd*) CreateItemWnd(new P5AdhocFrame(new AdhocTableVisualizer()), controller, null);

  [Fact]
  public void TheRefreshCommandReachesTheController()
  {
    AdhocFrameWnd* frame = Frame();
    // Command id 2 is not handled: it returns 0 and records nothing. Id 1 returns 1 and hands the
    // frame's own item view to OnFrameRefresh.
    Assert.Equal(0, Native.Send(frame, 0x111U, 2U));
    Assert.Empty(controller.Refreshed);
    Assert.Equal(1, Native.Send(frame, 0x111U, 1U));
    Assert.Same(GetItemView((AdhocVisualItemWnd*) frame), Assert.Single(controller.Refreshed));
  }

  [Fact]
  public void TheMouseShowsAndHidesTheFrameButton()
  {
    AdhocFrameWnd* frame = Frame();
    // The button is read as a child window at a fixed byte offset inside the frame object.
    byte* button = (byte*) frame + 116;
    Assert.False(Native.Visible(button));
    // Win32 packs y in the high word and x in the low word, so this is a mouse position of x 7, y
    // 5. It shows the button and invalidates the frame once.
    Native.Send(frame, 0x200U, 0U, 5 << 16 | 7);
    Assert.True(Native.Visible(button));
    Assert.Equal(1, GetInvalidationCount((CWnd*) frame));
    Native.Send(frame, 0x2A3U);
    Assert.False(Native.Visible(button));
    Assert.Equal(1, Native.Send(frame, 0x14U));
  }

  [Fact]
  public void ReportWindowSizeMakesTheCurrentViewFillIt()
  {
    P5AdhocReport report = new P5AdhocReport();
    report.GetViews().Add(new P5AdhocView(null));
    AdhocReportWnd* window = ConstructReportWnd(Native.New<AdhocReportWnd>(), report, controller, null);
    // The view is shrunk to 20 by 20 after the window is sized, so only the size message below can
    // make it fill 300 by 200.
    SetWindowPos((CWnd*) window, 0, 10, 10, 300, 200, 0U);
    AdhocVisualItemWnd* view = (AdhocVisualItemWnd*) GetCurrentView(window);
    Resize(view, 20, 20);
    // The size lParam packs height 200 in the high word and width 300 in the low word.
    Native.Send(window, 5U, 0U, 200 << 16 | 300);
    Assert.Equal(new tagRECT { right = 300, bottom = 200 }, Native.Rect(view));
  }

  [Fact]
  public void ReportUiTogglesAndChecksItsControlBar()
  {
    // A wParam of -1 with a CCmdUI asks for the checkmark, and 0 with null toggles the bar. A
    // visible bar gives m_nCheck 1 and a hidden one gives 0.
    AdhocReportUi* ui = ConstructReportUi(Native.New<AdhocReportUi>());
    byte* bar = (byte*) ui + 2280;
    CCmdUI command = new CCmdUI();
    Assert.Equal(1, OnCmdMsg(ui, ReportUiControlBarId, -1, &command));
    Assert.Equal(1, command.m_nCheck);
    Assert.Equal(1, OnCmdMsg(ui, ReportUiControlBarId, 0, null));
    Assert.False(Native.Visible(bar));
    OnCmdMsg(ui, ReportUiControlBarId, -1, &command);
    Assert.Equal(0, command.m_nCheck);
    OnCmdMsg(ui, ReportUiControlBarId, 0, null);
    Assert.True(Native.Visible(bar));
    // Only the control bar's own id is handled, and once the bar is destroyed even that id returns
    // 0.
    Assert.Equal(0, OnCmdMsg(ui, ReportUiControlBarId + 1U, 0, null));
    DestroyWindowObject((CWnd*) bar);
    Assert.Equal(0, OnCmdMsg(ui, ReportUiControlBarId, 0, null));
    Assert.Equal(39104U, GetMenuResourceId(ui));
    Assert.Equal(39105U, GetToolBarResourceId(ui));
  }

  [Fact]
  public void ItemWindowsTrackTheirStateAndPosition()
  {
    AdhocVisualItemWnd* item = (AdhocVisualItemWnd*) Frame();
    // Hide on an item that was never shown, then ShowWindow behind the item's back, then Hide
    // again: IsShown stays false but the window stays visible. Show is needed to set both.
    Hide(item);
    ShowWindow((CWnd*) item, 5);
    Hide(item);
    Assert.False(IsShown(item));
    Assert.True(Native.Visible(item));
    Show(item);
    Assert.True(IsShown(item));
    SetPosition(item, 1234, new CRect { left = 4, top = 6, right = 54, bottom = 36 });
    // SetPosition without a container keeps the container 1234 set by the first call.
    SetPosition(item, new CRect { left = 5, top = 7, right = 45, bottom = 27 });
    Assert.Equal(1234, (int) GetItemContainer(item));
    Resize(item, 60, 30);
    // Resize keeps the origin at 5,7 and sets the size to 60 by 30, so right is 5 + 60 = 65 and
    // bottom is 7 + 30 = 37.
    Assert.Equal(new tagRECT { left = 5, top = 7, right = 65, bottom = 37 }, Native.Rect(item));
    CRect client;
    // The client rect always starts at 0,0 with the window's size.
    Assert.Equal(new CRect { right = 60, bottom = 30 }, *GetItemClientRect(item, &client));
    AdhocVisualizerWnd* hosted = GetVisualizerWindow((AdhocFrameWnd*) item);
    SetWindowPos((CWnd*) hosted, 0, 0, 0, 8, 9, 0U);
    Assert.Equal(new CRect { right = 8, bottom = 9 }, *GetVisualizerClientRect(hosted, &client));
  }
}
