/*
 * Model classes for the visual tree the report windows are built from. A frame holds one
 * visualizer, a stack panel holds ordered children and an orientation fixed at construction, a
 * view wraps one content item, a grid holds items, and a page control holds pages plus a selected
 * index. The setters only store a value and nothing here notifies a window, so code that changes a
 * model must then call the matching view's OnChange method. Every collection is a P5AdhocList, so
 * the window code reads counts and items the same way for each.
 */
using System.Collections.Generic;

namespace Dorlalix.P5.Adhoc.Kernel.Impl.Visual
{
  /// <summary>
  /// The one list type of the model; every collection of items, pages and views is one.
  /// </summary>
  public class P5AdhocList<T> : List<T>
  {
    /// <summary>
    /// Same value as Count; the window code uses it for its loops, and ArrangeStack divides the
    /// panel's area by it.
    /// </summary>
    public int GetCount() => Count;
  }

  public class P5AdhocVisualItem
  {
  }

  public class P5AdhocFrame : P5AdhocVisualItem
  {
    private AdhocVisualizer visualizer;

    public P5AdhocFrame(AdhocVisualizer visualizer) => this.visualizer = visualizer;

    public AdhocVisualizer GetVisualizer() => visualizer;

    /// <summary>
    /// Only stores the new visualizer; the frame window keeps its old visualizer window until
    /// FrameVisualizerOnChange destroys it and builds one for the new model.
    /// </summary>
    public void SetVisualizer(AdhocVisualizer visualizer) => this.visualizer = visualizer;
  }

  /// <summary>
  /// Chooses between ArrangeHorizontal and ArrangeVertical; Horizontal has the value 0 and Vertical
  /// the value 1.
  /// </summary>
  public enum StackPanelOrientation
  {
    Horizontal,
    Vertical,
  }

  public class P5AdhocStackPanel : P5AdhocVisualItem
  {
    /// <summary>
    /// List order is layout order: ArrangeStack gives the child at index k the k-th equal slice of
    /// the panel.
    /// </summary>
    private readonly P5AdhocList<P5AdhocVisualItem> children = new P5AdhocList<P5AdhocVisualItem>();
    private readonly StackPanelOrientation orientation;

    public P5AdhocStackPanel(StackPanelOrientation orientation) => this.orientation = orientation;

    public P5AdhocList<P5AdhocVisualItem> GetChildren() => children;

    public StackPanelOrientation GetOrientation() => orientation;
  }

  public class P5AdhocView : P5AdhocVisualItem
  {
    /// <summary>
    /// The view window builds its root item window from this content once, when it is constructed.
    /// </summary>
    private readonly P5AdhocVisualItem content;

    public P5AdhocView(P5AdhocVisualItem content) => this.content = content;

    public P5AdhocVisualItem GetContent() => content;
  }

  public class P5AdhocRowDefinition
  {
  }

  public class P5AdhocColumnDefinition
  {
  }

  public class P5AdhocGrid : P5AdhocVisualItem
  {
    private readonly P5AdhocList<P5AdhocVisualItem> items = new P5AdhocList<P5AdhocVisualItem>();

    public P5AdhocList<P5AdhocVisualItem> GetItems() => items;
  }

  public class P5AdhocPageControlPage
  {
    /// <summary>
    /// Page windows are looked up by this content instance, so two pages sharing one content object
    /// both resolve to the first matching window.
    /// </summary>
    private readonly P5AdhocVisualItem content;

    public P5AdhocPageControlPage(P5AdhocVisualItem content) => this.content = content;

    public P5AdhocVisualItem GetContent() => content;
  }

  public class P5AdhocPageControl : P5AdhocVisualItem
  {
    private readonly P5AdhocList<P5AdhocPageControlPage> pages = new P5AdhocList<P5AdhocPageControlPage>();
    /// <summary>
    /// Starts at 0. PageControlSelectedIndexOnChange shows only the page whose index equals it, so
    /// with 3 pages and index 5 every page is hidden.
    /// </summary>
    private int selectedIndex;

    public P5AdhocList<P5AdhocPageControlPage> GetPages() => pages;

    public int GetSelectedIndex() => selectedIndex;

    public void SetSelectedIndex(int index) => selectedIndex = index;
  }
}
