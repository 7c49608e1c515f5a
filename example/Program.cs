// The host application's part, end to end: a GUI thread on the main thread, a report model, the
// report UI and report window made by the library, a refresh, a selection and one work item sent
// from a second thread.
using Dorlalix.P5.Adhoc.Kernel.Impl;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Ui;
using Dorlalix.P5.Adhoc.Ui.Mvc;
using System;
using System.Threading;

/// <summary>
/// The controller handed to ConstructReportWnd, which passes it on to every view, item and
/// visualizer window it builds.
/// </summary>
internal sealed class PrintingController : AdhocController
{
  /// <summary>
  /// The cast holds because a frame view's model is a P5AdhocFrame. For the first frame this prints
  /// AdhocComboBoxVisualizer.
  /// </summary>
  public override void OnFrameRefresh(IAdhocFrameView frame) => Console.WriteLine("controller: refresh the frame showing " + ((P5AdhocFrame) frame.GetModel()).GetVisualizer().GetType().Name);
}

internal static class Program
{
  private static unsafe int Main()
  {
    // Runs first, so the main thread becomes the GUI thread that later runs the message loop and
    // the work item.
    P5AdhocGuiThread.Initialize();
    Console.WriteLine("GUI thread started on thread " + Thread.CurrentThread.ManagedThreadId);

    // Kept in a local so the selection can later be changed through the model.
    AdhocComboBoxVisualizer combo = new AdhocComboBoxVisualizer();
    // The model tree is one report with one view, whose content is a vertical stack panel holding
    // a combo frame and a table frame; the window tree built below follows the same shape.
    P5AdhocStackPanel panel = new P5AdhocStackPanel(StackPanelOrientation.Vertical);
    panel.GetChildren().Add(new P5AdhocFrame(combo));
    panel.GetChildren().Add(new P5AdhocFrame(new AdhocTableVisualizer()));
    P5AdhocReport report = new P5AdhocReport();
    report.GetViews().Add(new P5AdhocView(panel));

    // Memory from Module1.@new, sized to the native struct, is constructed in place; the report UI
    // is the top-level window that contains the report window.
    AdhocReportUi* ui = Module1.ConstructReportUi((AdhocReportUi*) Module1.@new((uint) sizeof(AdhocReportUi)));
    // Builds one view window per report view, with its item and visualizer windows; the first view
    // becomes the current one.
    AdhocReportWnd* reportWnd = Module1.ConstructReportWnd((AdhocReportWnd*) Module1.@new((uint) sizeof(AdhocReportWnd)), report, new PrintingController(), (CWnd*) ui);
    Module1.SetWindowPos((CWnd*) reportWnd, 0, 0, 0, 640, 480, 0x14U);
    AdhocViewWnd* viewWnd = Module1.GetCurrentView(reportWnd);
    // The cast holds only because this view's content is the stack panel.
    AdhocStackPanelWnd* panelWnd = (AdhocStackPanelWnd*) Module1.GetRootItemWnd(viewWnd);
    CRect area;
    // The view's client area becomes the panel's rectangle, and arranging then gives each of the
    // two frames half the height.
    Module1.GetItemClientRect((AdhocVisualItemWnd*) viewWnd, &area);
    Module1.SetPosition((AdhocVisualItemWnd*) panelWnd, area);
    Module1.ArrangeChildren(panelWnd);

    Console.WriteLine("window tree:");
    Print("report", Module1.GetReportView(reportWnd).GetModel(), (CWnd*) reportWnd, 1);
    Print("view", Module1.GetItemModel((AdhocVisualItemWnd*) viewWnd), (CWnd*) viewWnd, 2);
    Print("stack panel", Module1.GetItemModel((AdhocVisualItemWnd*) panelWnd), (CWnd*) panelWnd, 3);
    AdhocFrameWnd* firstFrame = null;
    foreach (P5AdhocVisualItem child in panel.GetChildren())
    {
      AdhocFrameWnd* frameWnd = (AdhocFrameWnd*) Module1.FindStackPanelItemWnd(panelWnd, child);
      // Keeps the first frame found, which is the combo frame because it was added to the panel
      // first.
      firstFrame = firstFrame == null ? frameWnd : firstFrame;
      Print("frame", child, (CWnd*) frameWnd, 4);
      Print("visualizer", Module1.GetVisualizerModel(Module1.GetVisualizerWindow(frameWnd)), (CWnd*) Module1.GetVisualizerWindow(frameWnd), 5);
    }

    // Sends command id 1, the frame button's refresh, to the frame's HWND stored at offset 32; the
    // frame's message map routes it to FrameOnCommand.
    int handled = Module1.SendMessageW((HWND__*) *(int*) ((byte*) firstFrame + 32), 0x111U, 1U, 0);
    Console.WriteLine("refresh command to the first frame returned " + handled);

    AdhocVisualizerWnd* comboWnd = Module1.GetVisualizerWindow(firstFrame);
    // The model is changed first and the view is told afterwards, so the control takes index 2
    // from the model.
    combo.SetSelectedIndex(2);
    ((IAdhocComboVisualizerView) Module1.GetVisualizerView(comboWnd)).SelectedIndexOnChange();
    // Reads the selection back from the combo control's handle at 136: the control sits at offset
    // 104 and its handle 32 bytes into it.
    Console.WriteLine("combo box selection after SelectedIndexOnChange: " + Module1.SendMessageW((HWND__*) *(int*) ((byte*) comboWnd + 136), 0x147U, 0U, 0));

    int secondId = 0;
    Thread second = new Thread(() =>
    {
      // Assigned before SyncExecute, so the work item, which captures the same variable, prints
      // this thread's id.
      secondId = Thread.CurrentThread.ManagedThreadId;
      AdhocGuiThread.GetInstance().SyncExecute(() => Console.WriteLine("work item sent from thread " + secondId + " ran on thread " + Thread.CurrentThread.ManagedThreadId));
      Console.WriteLine("SyncExecute returned on thread " + secondId);
    });
    second.Start();
    // Keeps the main thread dispatching messages until the second thread ends, so the item it
    // sends can run here while SyncExecute waits.
    Module1.RunMessageLoop(() => !second.IsAlive);

    Module1.DestroyWindowObject((CWnd*) ui);
    Console.WriteLine("report UI destroyed: " + (Module1.IsWindow(*(int*) ((byte*) ui + 32)) == 0 ? "yes" : "no"));
    return 0;
  }

  private static unsafe void Print(string kind, object model, CWnd* window, int depth)
  {
    tagRECT rect;
    Module1.GetWindowRect(window, &rect);
    // Indents two spaces per depth level, so depth 4 gives 8 spaces; the report window sized 640
    // by 480 prints as 640x480.
    Console.WriteLine(new string(' ', 2 * depth) + kind + " (" + model.GetType().Name + ") at " + rect.left + "," + rect.top + " size " + (rect.right - rect.left) + "x" + (rect.bottom - rect.top));
  }
}
