/*
 * Checks how visual-item and visualizer windows map back to their models and follow model changes.
 * Factory calls and the Construct functions build windows for frames, reports, stack panels, grids
 * and page controls. Each window's view returns its model and can find the views of its children.
 * Visualizer views report a data format per window type. After a model setter, the matching
 * OnChange call on the view moves selection, shown pages or the hosted visualizer window to match.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;
using Dorlalix.P5.Adhoc.Ui.Mvc;
using Xunit;
using static Dorlalix.P5.Adhoc.Kernel.Intf.DataFormat;
using static Module1;

public unsafe class WindowTests
{
  private readonly RecordingController controller = new RecordingController();

  [Fact]
  public void TheItemLookUpBuildsAFrameHostingItsVisualizer()
  {
    AdhocComboBoxVisualizer combo = new AdhocComboBoxVisualizer();
    P5AdhocFrame frame = new P5AdhocFrame(combo);
    AdhocFrameWnd* window = (AdhocFrameWnd*) CreateItemWnd(frame, controller, null);
    // The frame's view returns the same frame object, and the hosted visualizer window's view
    // returns the same combo model.
    Assert.Same(frame, ((IAdhocFrameView) GetItemView((AdhocVisualItemWnd*) window)).GetModel());
    IAdhocVisualizerView hosted = GetVisualizerView(GetVisualizerWindow(window));
    Assert.Same(combo, hosted.GetModel());
    Assert.Equal(DATA_FORMAT_TABLE, hosted.GetDesiredFormat());
  }

  [Fact]
  public void EveryVisualizerViewGivesBackItsModelAndFormat()
  {
    // Both fusion and html are plain AdhocVisualizer objects, yet their windows report different
    // formats, so the format comes from the window type and not from the model.
    AdhocVisualizer fusion = new AdhocVisualizer(), html = new AdhocVisualizer();
    (AdhocVisualizer, DataFormat)[] cases =
    {
      (new AdhocComboBoxVisualizer(), DATA_FORMAT_TABLE), (new P5ExpressReportVisualizer(), DATA_FORMAT_CUBE_ARRAY),
      (new FlashMapVisualizer(), DATA_FORMAT_TABLE), (new SimpleTabsVisualizer(), DATA_FORMAT_TABLE),
      (new AdhocTableVisualizer(), DATA_FORMAT_TABLE), (new P5ProceduralReportVisualizer(), DATA_FORMAT_XML),
    };
    // Each visualizer subclass given to CreateVisualizerWnd is paired with the format its view
    // must report.
    foreach ((AdhocVisualizer model, DataFormat format) in cases)
      Check(CreateVisualizerWnd(model, controller, null), model, format);
    Check((AdhocVisualizerWnd*) ConstructFusionChartVisualizerWnd(Native.New<AdhocFusionChartVisualizerWnd>(), fusion, controller, null), fusion, DATA_FORMAT_TABLE);
    Check((AdhocVisualizerWnd*) ConstructHtmlTextVisualizerWnd(Native.New<AdhocHtmlTextVisualizerWnd>(), html, controller, null), html, DATA_FORMAT_CUBE_ARRAY);
  }

  private static void Check(AdhocVisualizerWnd* window, AdhocVisualizer model, DataFormat format)
  {
    Assert.Same(model, GetVisualizerView(window).GetModel());
    Assert.Equal(format, GetVisualizerView(window).GetDesiredFormat());
  }

  [Fact]
  public void ContainersFindTheViewsOfTheirChildren()
  {
    // The second frame has no visualizer, and the second report view has no content. This shows
    // that lookups work on empty items too.
    P5AdhocFrame first = new P5AdhocFrame(new AdhocTableVisualizer()), second = new P5AdhocFrame(null);
    P5AdhocStackPanel panel = new P5AdhocStackPanel(StackPanelOrientation.Vertical);
    panel.GetChildren().AddRange(new[] { first, second });
    P5AdhocReport report = new P5AdhocReport();
    report.GetViews().AddRange(new[] { new P5AdhocView(panel), new P5AdhocView(null) });
    AdhocReportWnd* reportWnd = ConstructReportWnd(Native.New<AdhocReportWnd>(), report, controller, null);
    Assert.Same(report, GetReport(reportWnd));
    Assert.Same(report, GetReportView(reportWnd).GetModel());
    IAdhocViewView secondView = GetReportView(reportWnd).GetViewView(report.GetViews()[1]);
    Assert.Same(report.GetViews()[1], secondView.GetModel());
    // The current view is the report's first view, and its root item window is the stack panel.
    AdhocViewWnd* current = GetCurrentView(reportWnd);
    Assert.Same(report.GetViews()[0], GetItemModel((AdhocVisualItemWnd*) current));
    Assert.True(GetReportWnd(current) == reportWnd);
    IAdhocStackPanelView panelView = (IAdhocStackPanelView) GetItemView(GetRootItemWnd(current));
    Assert.Same(panel, panelView.GetModel());
    Assert.Same(second, panelView.GetItemView(second).GetModel());

    P5AdhocGrid grid = new P5AdhocGrid();
    grid.GetItems().Add(first);
    IAdhocGridView gridView = (IAdhocGridView) GetItemView((AdhocVisualItemWnd*) ConstructGridWnd(Native.New<AdhocGridWnd>(), grid, controller, null));
    Assert.Same(first, gridView.GetItemView(first).GetModel());

    P5AdhocPageControl pages = PageControl(first, second);
    IAdhocPageControlView pagesView = (IAdhocPageControlView) GetItemView((AdhocVisualItemWnd*) ConstructPageControlWnd(Native.New<AdhocPageControlWnd>(), pages, controller, null));
    Assert.Same(second, pagesView.GetPageContent(pages.GetPages()[1]).GetModel());
    // A page that does not belong to the control gives null and does not throw.
    Assert.Null(pagesView.GetPageContent(new P5AdhocPageControlPage(new P5AdhocFrame(null))));
  }

  /// <summary>
  /// Each content is wrapped in its own page, in argument order.
  /// </summary>
  private static P5AdhocPageControl PageControl(params P5AdhocVisualItem[] contents)
  {
    P5AdhocPageControl pages = new P5AdhocPageControl();
    foreach (P5AdhocVisualItem content in contents)
      pages.GetPages().Add(new P5AdhocPageControlPage(content));
    return pages;
  }

  [Fact]
  public void SelectionsFollowTheModel()
  {
    AdhocComboBoxVisualizer combo = new AdhocComboBoxVisualizer();
    SimpleTabsVisualizer tabs = new SimpleTabsVisualizer();
    AdhocVisualizerWnd* comboWnd = CreateVisualizerWnd(combo, controller, null), tabsWnd = CreateVisualizerWnd(tabs, controller, null);
    combo.SetSelectedIndex(3);
    tabs.SetSelectedIndex(2);
    ((IAdhocComboVisualizerView) GetVisualizerView(comboWnd)).SelectedIndexOnChange();
    ((IAdhocSimpleTabControlVisualizerView) GetVisualizerView(tabsWnd)).SelectedIndexOnChange();
    // The native control window read at a fixed byte offset answers with the index set on the
    // model, so OnChange copies the model's selection into the control.
    Assert.Equal(3, Native.Send((byte*) comboWnd + 104, 0x147U));
    Assert.Equal(2, Native.Send((byte*) tabsWnd + 104, 0x130BU));

    P5AdhocPageControl pages = PageControl(new P5AdhocFrame(null), new P5AdhocFrame(null));
    AdhocPageControlWnd* pagesWnd = ConstructPageControlWnd(Native.New<AdhocPageControlWnd>(), pages, controller, null);
    AdhocVisualItemWnd* page0 = FindPageContentWnd(pagesWnd, pages.GetPages()[0]), page1 = FindPageContentWnd(pagesWnd, pages.GetPages()[1]);
    // Only the first page's content is visible at first.
    Assert.True(Native.Visible(page0) && !Native.Visible(page1));
    pages.SetSelectedIndex(1);
    ((IAdhocPageControlView) GetItemView((AdhocVisualItemWnd*) pagesWnd)).SelectedIndexOnChange();
    // After OnChange, page 1 is shown and visible, and page 0 is neither.
    Assert.True(!IsShown(page0) && IsShown(page1) && !Native.Visible(page0) && Native.Visible(page1));
  }

  [Fact]
  public void VisualizerOnChangeReplacesTheHostedWindow()
  {
    P5AdhocFrame frame = new P5AdhocFrame(new AdhocComboBoxVisualizer());
    AdhocFrameWnd* window = (AdhocFrameWnd*) CreateItemWnd(frame, controller, null);
    int old = Native.Hwnd(GetVisualizerWindow(window));
    AdhocTableVisualizer table = new AdhocTableVisualizer();
    frame.SetVisualizer(table);
    ((IAdhocFrameView) GetItemView((AdhocVisualItemWnd*) window)).VisualizerOnChange();
    // IsWindow returning 0 for the old handle shows OnChange destroyed the previous hosted window
    // and did not just hide it.
    Assert.Equal(0, IsWindow(old));
    Assert.IsType<UiAdhocTableVisualizerView>(GetVisualizerView(GetVisualizerWindow(window)));
    Assert.Same(table, GetVisualizerModel(GetVisualizerWindow(window)));
  }

  /// <summary>
  /// A 200 by 100 area is split in half along the orientation. Vertical puts the second child at
  /// top 50 with size 200 by 50, and horizontal puts it at left 100 with size 100 by 100.
  /// </summary>
  [Theory]
  [InlineData(StackPanelOrientation.Vertical, 0, 50, 200, 50)]
  [InlineData(StackPanelOrientation.Horizontal, 100, 0, 100, 100)]
  public void StackPanelsShareTheirAreaInModelOrder(StackPanelOrientation orientation, int left, int top, int width, int height)
  {
    P5AdhocStackPanel panel = new P5AdhocStackPanel(orientation);
    panel.GetChildren().AddRange(new[] { new P5AdhocFrame(null), new P5AdhocFrame(null) });
    AdhocStackPanelWnd* window = ConstructStackPanelWnd(Native.New<AdhocStackPanelWnd>(), panel, controller, null);
    Resize((AdhocVisualItemWnd*) window, 200, 100);
    ArrangeChildren(window);
    AdhocVisualItemWnd* second = FindStackPanelItemWnd(window, panel.GetChildren()[1]);
    Assert.Equal(new tagRECT { left = left, top = top, right = left + width, bottom = top + height }, Native.Rect(second));
    Assert.True(GetItemContainer(second) == window);
    // With the children cleared, resizing and arranging leave the old second window where it was.
    panel.GetChildren().Clear();
    Resize((AdhocVisualItemWnd*) window, 50, 50);
    ArrangeChildren(window);
    Assert.Equal(new tagRECT { left = left, top = top, right = left + width, bottom = top + height }, Native.Rect(second));
  }
}
