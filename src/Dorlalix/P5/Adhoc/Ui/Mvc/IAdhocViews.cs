/*
 * Interfaces through which the report kernel reaches the user interface. Each view hands back the
 * model it shows, containers take add and remove notices and map a child model to that child's
 * view, and the OnChange methods are called after a model has already been changed.
 * Module1.Windows makes one Ui* adapter for each window it constructs and keeps it through a GC
 * handle in the window's view slot. AdhocController goes the other way: the host supplies it, and
 * it is passed down to every window.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;

namespace Dorlalix.P5.Adhoc.Ui.Mvc
{
  /// <summary>
  /// The views the report kernel talks to; the Ui* adapters implement them over native windows.
  /// </summary>
  public interface IAdhocVisualItemView
  {
    /// <summary>
    /// The example host casts a frame view's model to P5AdhocFrame, which depends on every frame
    /// view being built from a frame.
    /// </summary>
    P5AdhocVisualItem GetModel();
  }

  public interface IAdhocContainerView : IAdhocVisualItemView
  {
  }

  public interface IAdhocFrameView : IAdhocVisualItemView
  {
    /// <summary>
    /// Call it after P5AdhocFrame.SetVisualizer. On the window side the same change is made by
    /// FrameVisualizerOnChange, which destroys the hosted visualizer window and creates one for the
    /// current visualizer.
    /// </summary>
    void VisualizerOnChange();

    void VisualDataOnChange();
  }

  public interface IAdhocStackPanelView : IAdhocContainerView
  {
    void ItemOnAdd(P5AdhocVisualItem item);

    void ItemOnRemove(P5AdhocVisualItem item);

    /// <summary>
    /// On the window side the look-up compares models by reference, so pass the same instance that
    /// was added to the panel; an unknown model finds no window.
    /// </summary>
    IAdhocVisualItemView GetItemView(P5AdhocVisualItem itemModel);
  }

  public interface IAdhocGridView : IAdhocContainerView
  {
    void ItemOnAdd(P5AdhocVisualItem item);

    void ItemOnRemove(P5AdhocVisualItem item);

    void RowOnAdd(P5AdhocRowDefinition row);

    void RowOnRemove(P5AdhocRowDefinition row);

    void ColumnOnAdd(P5AdhocColumnDefinition column);

    void ColumnOnRemove(P5AdhocColumnDefinition column);

    IAdhocVisualItemView GetItemView(P5AdhocVisualItem itemModel);
  }

  public interface IAdhocPageControlView : IAdhocContainerView
  {
    /// <summary>
    /// On the window side PageControlSelectedIndexOnChange shows only the page at the model's
    /// selected index and hides every other page.
    /// </summary>
    void SelectedIndexOnChange();

    void PageOnAdd(P5AdhocPageControlPage page);

    void PageOnRemove(P5AdhocPageControlPage page);

    IAdhocVisualItemView GetPageContent(P5AdhocPageControlPage page);
  }

  public interface IAdhocViewView : IAdhocVisualItemView
  {
    IAdhocContainerView GetOwner();

    void ContentOnChange();
  }

  public interface IAdhocReportView
  {
    /// <summary>
    /// The window side keeps this model through a GC handle at offset 9556 of the report window.
    /// </summary>
    P5AdhocReport GetModel();

    IAdhocViewView GetViewView(P5AdhocView viewModel);

    void ViewOnAdd(P5AdhocView view);

    void ViewOnRemove(P5AdhocView view);

    void DefaultViewOnChange();
  }

  public interface IAdhocVisualizerView
  {
    AdhocVisualizer GetModel();

    /// <summary>
    /// Tells the caller which DataFormat to use for the IData it hands to RefreshData.
    /// </summary>
    DataFormat GetDesiredFormat();
  }

  public interface IAdhocComboVisualizerView : IAdhocVisualizerView
  {
    /// <summary>
    /// The caller sets the index on the AdhocComboBoxVisualizer first; on the window side
    /// ComboBoxSelectedIndexOnChange then copies the model's index into the native combo control.
    /// </summary>
    void SelectedIndexOnChange();

    void RefreshData(IData data);
  }

  public interface IAdhocSimpleTabControlVisualizerView : IAdhocVisualizerView
  {
    void SelectedIndexOnChange();

    void RefreshData(IData data);
  }

  public interface IAdhocFlashMapVisualizerView : IAdhocVisualizerView
  {
    void RefreshData(IData data);
  }

  public interface IAdhocTableVisualizerView : IAdhocVisualizerView
  {
  }

  public interface IAdhocProceduralReportVisualizerView : IAdhocVisualizerView
  {
  }

  public interface IAdhocExpressReportVisualizerView : IAdhocVisualizerView
  {
  }

  public interface IAdhocFusionChartVisualizerView : IAdhocVisualizerView
  {
  }

  public interface IHtmlTextVisualizerView : IAdhocVisualizerView
  {
  }

  /// <summary>
  /// The caller of the library hands in its own controller; the frames ask it to refresh.
  /// </summary>
  public abstract class AdhocController
  {
    /// <summary>
    /// The controller passed to ConstructReportWnd is stored by GC handle in every item and
    /// visualizer window. Command id 1 of a frame, which is its button's id, is the frame's
    /// refresh.
    /// </summary>
    public abstract void OnFrameRefresh(IAdhocFrameView frame);
  }
}
