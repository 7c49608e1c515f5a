/*
 * Builds the native window objects for the report, its views, containers, frames and visualizers
 * from their model objects, and looks windows up again by model. Each factory is a 4-byte object
 * whose first int points to a two-slot function table: an accept test and a create function.
 * CreateItemWnd and CreateVisualizerWnd walk their registry in registration order and use the
 * first factory that accepts. Each Construct function stores GC handles to its view adapter, model
 * and controller at fixed offsets, then creates the window with a destroy callback, which frees
 * the window type's extra parts first and the shared handles and memory last. Containers build
 * their child windows while being constructed; later look-ups walk the child windows and compare
 * models by reference.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Ui.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// The window types built from their models, the factories and their two registries, and the
/// look-ups inside containers.
/// </summary>
internal partial class Module1
{
  /// <summary>
  /// Each registry is a 16-byte zeroed block: the int at offset 0 points to the factory array and
  /// the int at offset 4 holds the count.
  /// </summary>
  internal static unsafe AdhocViewFactoryHolder* viewFactories;
  internal static unsafe AdhocVisualizerWndFactoryHolder* visualizerWndFactories;

  /// <summary>
  /// Allocates a normal GCHandle, so the target stays alive until the matching FreeHandle, and
  /// stores the handle as a 32-bit int in the slot.
  /// </summary>
  internal static unsafe void SetHandle(void* slot, object target) => *(int*) slot = GCHandle.ToIntPtr(GCHandle.Alloc(target)).ToInt32();

  internal static unsafe void** NewFunctionTable(void* first, void* second)
  {
    // calloc gives two zeroed pointer-width slots; factories use them as accept test and create,
    // and work item holders as execute and destroy.
    void** table = (void**) calloc(2U, (uint) sizeof(void*));
    table[0] = first;
    table[1] = second;
    return table;
  }

  /// <summary>
  /// A native object keeps its function table's address in the int at offset 0.
  /// </summary>
  internal static unsafe void* VirtualSlot(void* instance, int slot) => ((void**) *(int*) instance)[slot];

  private static unsafe void* NewFactory(void* contains, void* create)
  {
    // The object is just the table's address, so VirtualSlot(factory, 0) is the accept test and
    // VirtualSlot(factory, 1) is the create function.
    int* factory = (int*) @new(4U);
    *factory = (int) NewFunctionTable(contains, create);
    return factory;
  }

  internal static unsafe void ConstructFactoryRegistries()
  {
    // Factories are tried in the order added here, so for each model the first factory that
    // accepts it wins.
    viewFactories = (AdhocViewFactoryHolder*) calloc(1U, 16U);
    // This registry gets two factories: frames first, then stack panels.
    AddViewFactory(viewFactories, (IAdhocViewFactory*) NewFactory((delegate*<AdhocFrameWndFactory*, P5AdhocVisualItem, bool>) &FrameFactoryContains, (delegate*<AdhocFrameWndFactory*, P5AdhocVisualItem, AdhocController, AdhocContainerWnd*, AdhocVisualItemWnd*>) &FrameFactoryCreateWindow));
    AddViewFactory(viewFactories, (IAdhocViewFactory*) NewFactory((delegate*<AdhocStackPanelWndFactory*, P5AdhocVisualItem, bool>) &CanCreate, (delegate*<AdhocStackPanelWndFactory*, P5AdhocVisualItem, AdhocController, AdhocContainerWnd*, AdhocVisualItemWnd*>) &StackPanelFactoryCreateWindow));
    // Six visualizer factories follow, in this order: combo box, express report, flash map,
    // procedural report, tab control, table.
    visualizerWndFactories = (AdhocVisualizerWndFactoryHolder*) calloc(1U, 16U);
    AddVisualizerWndFactory(visualizerWndFactories, (IAdhocVisualizerWndFactory*) NewFactory((delegate*<AdhocComboBoxVisualizerWndFactory*, AdhocVisualizer, bool>) &ComboBoxFactoryContains, (delegate*<AdhocComboBoxVisualizerWndFactory*, AdhocVisualizer, AdhocController, AdhocFrameWnd*, AdhocVisualizerWnd*>) &ComboBoxFactoryCreateVisualizerWindow));
    AddVisualizerWndFactory(visualizerWndFactories, (IAdhocVisualizerWndFactory*) NewFactory((delegate*<AdhocExpressReportVisualizerWndFactory*, AdhocVisualizer, bool>) &ExpressReportFactoryContains, (delegate*<AdhocExpressReportVisualizerWndFactory*, AdhocVisualizer, AdhocController, AdhocFrameWnd*, AdhocVisualizerWnd*>) &ExpressReportFactoryCreateVisualizerWindow));
    AddVisualizerWndFactory(visualizerWndFactories, (IAdhocVisualizerWndFactory*) NewFactory((delegate*<AdhocFlashMapVisualizerWndFactory*, AdhocVisualizer, bool>) &FlashMapFactoryContains, (delegate*<AdhocFlashMapVisualizerWndFactory*, AdhocVisualizer, AdhocController, AdhocFrameWnd*, AdhocVisualizerWnd*>) &FlashMapFactoryCreateVisualizerWindow));
    AddVisualizerWndFactory(visualizerWndFactories, (IAdhocVisualizerWndFactory*) NewFactory((delegate*<AdhocProceduralReportVisualizerWndFactory*, AdhocVisualizer, bool>) &CanCreate, (delegate*<AdhocProceduralReportVisualizerWndFactory*, AdhocVisualizer, AdhocController, AdhocFrameWnd*, AdhocVisualizerWnd*>) &ProceduralReportFactoryCreateVisualizerWindow));
    AddVisualizerWndFactory(visualizerWndFactories, (IAdhocVisualizerWndFactory*) NewFactory((delegate*<AdhocTabControlVisualizerWndFactory*, AdhocVisualizer, bool>) &CanCreate, (delegate*<AdhocTabControlVisualizerWndFactory*, AdhocVisualizer, AdhocController, AdhocFrameWnd*, AdhocVisualizerWnd*>) &TabControlFactoryCreateVisualizerWindow));
    AddVisualizerWndFactory(visualizerWndFactories, (IAdhocVisualizerWndFactory*) NewFactory((delegate*<AdhocTableVisualizerWndFactory*, AdhocVisualizer, bool>) &CanCreate, (delegate*<AdhocTableVisualizerWndFactory*, AdhocVisualizer, AdhocController, AdhocFrameWnd*, AdhocVisualizerWnd*>) &TableFactoryCreateVisualizerWindow));
  }

  /// <summary>
  /// Registered by RegisterExitHandler: frees the factory objects and both registries.
  /// </summary>
  internal static unsafe void FreeFactoryRegistries()
  {
    // Each registry's factories are released before its array is freed, because ReleaseFactories
    // reads the array.
    ReleaseFactories((int*) viewFactories);
    FreeViewFactories((ATL.ViewFactoryArray*) viewFactories);
    ReleaseFactories((int*) visualizerWndFactories);
    FreeVisualizerWndFactories((ATL.VisualizerWndFactoryArray*) visualizerWndFactories);
    free(viewFactories);
    free(visualizerWndFactories);
    // Cleared so the registry pointers no longer point at freed memory.
    viewFactories = null;
    visualizerWndFactories = null;
  }

  private static unsafe void ReleaseFactories(int* holder)
  {
    // holder[0] is the array and holder[1] the count; each entry's table is freed with free
    // because it came from calloc, and the object itself is deleted because it came from @new.
    for (int k = 0; k < holder[1]; k++)
    {
      int* factory = (int*) ((int*) holder[0])[k];
      free((void*) *factory);
      delete(factory);
    }
  }

  /// <summary>
  /// The window for the item from the first view factory that accepts it; null when none does.
  /// </summary>
  internal static unsafe AdhocVisualItemWnd* CreateItemWnd(P5AdhocVisualItem model, AdhocController controller, AdhocContainerWnd* container)
  {
    // The count at offset 4 is read again on every pass; with an empty registry the loop does not
    // run and the result is null.
    for (int k = 0; k < *(int*) ((byte*) viewFactories + 4); k++)
    {
      void* factory = (void*) ((int*) *(int*) viewFactories)[k];
      // The model is passed to the accept test; only the first factory that returns true creates a
      // window, and any factories after it are not asked.
      if (((delegate*<void*, P5AdhocVisualItem, bool>) VirtualSlot(factory, 0))(factory, model))
        return ((delegate*<void*, P5AdhocVisualItem, AdhocController, AdhocContainerWnd*, AdhocVisualItemWnd*>) VirtualSlot(factory, 1))(factory, model, controller, container);
    }
    return null;
  }

  /// <summary>
  /// The window for the visualizer from the first visualizer factory that accepts it; null when
  /// none does.
  /// </summary>
  internal static unsafe AdhocVisualizerWnd* CreateVisualizerWnd(AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    for (int k = 0; k < *(int*) ((byte*) visualizerWndFactories + 4); k++)
    {
      void* factory = (void*) ((int*) *(int*) visualizerWndFactories)[k];
      if (((delegate*<void*, AdhocVisualizer, bool>) VirtualSlot(factory, 0))(factory, model))
        return ((delegate*<void*, AdhocVisualizer, AdhocController, AdhocFrameWnd*, AdhocVisualizerWnd*>) VirtualSlot(factory, 1))(factory, model, controller, frame);
    }
    return null;
  }

  internal static unsafe AdhocVisualItemWnd* StackPanelFactoryCreateWindow(AdhocStackPanelWndFactory* factory, P5AdhocVisualItem model, AdhocController controller, AdhocContainerWnd* owner)
  {
    // The memory is allocated before the try so the finally can reach it if construction throws.
    AdhocStackPanelWnd* window = (AdhocStackPanelWnd*) @new((uint) sizeof(AdhocStackPanelWnd));
    bool constructed = false;
    AdhocStackPanelWnd* result;
    try
    {
      // If @new returns null, the result is null and the window is not constructed.
      if (window != null)
      {
        result = ConstructStackPanelWnd(window, (P5AdhocStackPanel) model, controller, owner);
      }
      else
      {
        result = null;
      }
      // Set only after construction returns. If the cast or the constructor throws, the flag stays
      // false and the finally deletes the half-built memory through ___CxxCallUnwindDelDtor.
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        ___CxxCallUnwindDelDtor(&DeletePointer, window);
      }
    }
    return (AdhocVisualItemWnd*) result;
  }

  internal static unsafe AdhocVisualizerWnd* TabControlFactoryCreateVisualizerWindow(AdhocTabControlVisualizerWndFactory* factory, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    AdhocTabControlVisualizerWnd* window = (AdhocTabControlVisualizerWnd*) @new((uint) sizeof(AdhocTabControlVisualizerWnd));
    bool constructed = false;
    AdhocTabControlVisualizerWnd* result;
    try
    {
      if (window != null)
      {
        // Same allocation pattern as for the stack panel; a model that is not a
        // SimpleTabsVisualizer makes the cast throw, and the finally then deletes the memory.
        result = ConstructTabControlVisualizerWnd(window, (SimpleTabsVisualizer) model, controller, frame);
      }
      else
      {
        result = null;
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        ___CxxCallUnwindDelDtor(&DeletePointer, window);
      }
    }
    return (AdhocVisualizerWnd*) result;
  }

  internal static unsafe AdhocVisualizerWnd* TableFactoryCreateVisualizerWindow(AdhocTableVisualizerWndFactory* factory, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    AdhocTableVisualizerWnd* window = (AdhocTableVisualizerWnd*) @new((uint) sizeof(AdhocTableVisualizerWnd));
    bool constructed = false;
    AdhocTableVisualizerWnd* result;
    try
    {
      if (window != null)
      {
        // Same allocation pattern; the memory is deleted if the cast to AdhocTableVisualizer or
        // the constructor throws.
        result = ConstructTableVisualizerWnd(window, (AdhocTableVisualizer) model, controller, frame);
      }
      else
      {
        result = null;
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        ___CxxCallUnwindDelDtor(&DeletePointer, window);
      }
    }
    return (AdhocVisualizerWnd*) result;
  }

  internal static unsafe AdhocVisualizerWnd* ProceduralReportFactoryCreateVisualizerWindow(AdhocProceduralReportVisualizerWndFactory* factory, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    AdhocProceduralReportVisualizerWnd* window = (AdhocProceduralReportVisualizerWnd*) @new((uint) sizeof(AdhocProceduralReportVisualizerWnd));
    bool constructed = false;
    AdhocProceduralReportVisualizerWnd* result;
    try
    {
      if (window != null)
      {
        // Same allocation pattern; the memory is deleted if the cast to
        // P5ProceduralReportVisualizer or the constructor throws.
        result = ConstructProceduralReportVisualizerWnd(window, (P5ProceduralReportVisualizer) model, controller, frame);
      }
      else
      {
        result = null;
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        ___CxxCallUnwindDelDtor(&DeletePointer, window);
      }
    }
    return (AdhocVisualizerWnd*) result;
  }

  /// <summary>
  /// Wires the item layout (view 84, model 88, controller 92, container 96, owner 100, shown 104)
  /// and creates the window, shown, as a child of its owner.
  /// </summary>
  private static unsafe void ConstructItemWnd(AdhocVisualItemWnd* window, object view, P5AdhocVisualItem model, AdhocController controller, AdhocContainerWnd* container, CWnd* owner, AFX_MSGMAP* map, delegate*<CWnd*, void> destroy)
  {
    byte* w = (byte*) window;
    // The view, model and controller are held through GC handles; the container and owner are
    // stored as raw pointers with no handle.
    SetHandle(w + 84, view);
    SetHandle(w + 88, model);
    SetHandle(w + 92, controller);
    *(int*) (w + 96) = (int) container;
    *(int*) (w + 100) = (int) owner;
    // The shown flag is set before the native window exists.
    w[104] = 1;
    // The destroy callback given here runs when the window object is destroyed and must free these
    // slots.
    CreateWindowObject((CWnd*) window, owner, map, destroy);
  }

  /// <summary>
  /// A model slot its window type freed already is left alone.
  /// </summary>
  private static unsafe void DestroyItemWnd(CWnd* window)
  {
    // Runs last in each item destroy chain, because it deletes the window memory that the
    // type-specific destroy callbacks read from.
    FreeHandle((GCRootItemView*) ((byte*) window + 84));
    if (*(int*) ((byte*) window + 88) != 0)
      FreeHandle((GCRootItemObject*) ((byte*) window + 88));
    FreeHandle((GCRootItemObject*) ((byte*) window + 92));
    delete(window);
  }

  /// <summary>
  /// Wires the visualizer layout (view 88, model 92, controller 96, frame 100) and creates the
  /// window as a child of its frame.
  /// </summary>
  private static unsafe void ConstructVisualizerWnd(AdhocVisualizerWnd* window, object view, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame, delegate*<CWnd*, void> destroy)
  {
    byte* w = (byte*) window;
    // The visualizer layout is the item layout moved by 4: view at 88 where an item window has 84,
    // with no container or shown flag.
    SetHandle(w + 88, view);
    SetHandle(w + 92, model);
    SetHandle(w + 96, controller);
    *(int*) (w + 100) = (int) frame;
    // Created as a child of its frame, with no message map.
    CreateWindowObject((CWnd*) window, (CWnd*) frame, null, destroy);
  }

  private static unsafe void DestroyVisualizerWnd(CWnd* window)
  {
    FreeHandle((GCRootVisualizerView*) ((byte*) window + 88));
    if (*(int*) ((byte*) window + 92) != 0)
      FreeHandle((GCRootVisualizerObject*) ((byte*) window + 92));
    FreeHandle((GCRootVisualizerObject*) ((byte*) window + 96));
    delete(window);
  }

  internal static unsafe AdhocComboBoxVisualizerWnd* ConstructComboBoxVisualizerWnd(AdhocComboBoxVisualizerWnd* window, AdhocComboBoxVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiAdhocComboVisualizerView(window), model, controller, frame, &DestroyComboBoxVisualizerWnd);
    // The native combo control is created at offset 104; its handle therefore sits at 104 + 32 =
    // 136, which is where the selection messages are sent.
    CreateWindowObject((CWnd*) ((byte*) window + 104), (CWnd*) window, null, null, 0U, "ComboBox");
    // Runs after the control exists, so the control starts with the model's selected index.
    ComboBoxSelectedIndexOnChange(window);
    return window;
  }

  private static unsafe void DestroyComboBoxVisualizerWnd(CWnd* window)
  {
    // Frees the model slot at 92 through the combo-specific root; DestroyVisualizerWnd then frees
    // that slot only if it still reads non-zero.
    FreeComboBoxVisualizerRoot((GCRootComboBoxVisualizer*) ((byte*) window + 92));
    DestroyVisualizerWnd(window);
  }

  internal static unsafe AdhocExpressReportVisualizerWnd* ConstructExpressReportVisualizerWnd(AdhocExpressReportVisualizerWnd* window, P5ExpressReportVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiAdhocExpressReportVisualizerView(window), model, controller, frame, &DestroyExpressReportVisualizerWnd);
    return window;
  }

  private static unsafe void DestroyExpressReportVisualizerWnd(CWnd* window)
  {
    FreeExpressReportVisualizerRoot((GCRootExpressReportVisualizer*) ((byte*) window + 92));
    DestroyVisualizerWnd(window);
  }

  /// <summary>
  /// The flash window child sits at 104 and the flash vars builder at 188.
  /// </summary>
  internal static unsafe AdhocFlashMapVisualizerWnd* ConstructFlashMapVisualizerWnd(AdhocFlashMapVisualizerWnd* window, FlashMapVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiAdhocFlashMapVisualizerView(window), model, controller, frame, &DestroyFlashMapVisualizerWnd);
    CreateWindowObject((CWnd*) ((byte*) window + 104), (CWnd*) window, null, null);
    // The builder at 188 starts out as a _bstr_t made from an empty string.
    _bstr_t.Construct((_bstr_t*) ((byte*) window + 188), string.Empty);
    return window;
  }

  private static unsafe void DestroyFlashMapVisualizerWnd(CWnd* window)
  {
    // Parts are torn down in reverse order of construction: the flash child, the builder, and then
    // the base slots and memory.
    DestroyFlashWnd((AdhocFlashWnd*) ((byte*) window + 104));
    ReleaseFlashVarsBuilder((AdhocFlashVarsBuilder*) ((byte*) window + 188));
    DestroyVisualizerWnd(window);
  }

  internal static unsafe AdhocTabControlVisualizerWnd* ConstructTabControlVisualizerWnd(AdhocTabControlVisualizerWnd* window, SimpleTabsVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiAdhocSimpleTabControlVisualizerView(window), model, controller, frame, &DestroyVisualizerWnd);
    // The tab control child at 104 also has its handle at 136, which
    // TabControlSelectedIndexOnChange uses.
    CreateWindowObject((CWnd*) ((byte*) window + 104), (CWnd*) window, null, null, 0U, "SysTabControl32");
    // Copies the model's selected index into the control after the control has been created.
    TabControlSelectedIndexOnChange(window);
    return window;
  }

  internal static unsafe AdhocTableVisualizerWnd* ConstructTableVisualizerWnd(AdhocTableVisualizerWnd* window, AdhocTableVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    // Table, procedural report and fusion chart windows have no child control and use the plain
    // visualizer destroy.
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiAdhocTableVisualizerView(window), model, controller, frame, &DestroyVisualizerWnd);
    return window;
  }

  internal static unsafe AdhocProceduralReportVisualizerWnd* ConstructProceduralReportVisualizerWnd(AdhocProceduralReportVisualizerWnd* window, P5ProceduralReportVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiAdhocProceduralReportVisualizerView(window), model, controller, frame, &DestroyVisualizerWnd);
    return window;
  }

  internal static unsafe AdhocFusionChartVisualizerWnd* ConstructFusionChartVisualizerWnd(AdhocFusionChartVisualizerWnd* window, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiAdhocFusionChartVisualizerView(window), model, controller, frame, &DestroyVisualizerWnd);
    return window;
  }

  /// <summary>
  /// The HTML view child sits at 104.
  /// </summary>
  internal static unsafe AdhocHtmlTextVisualizerWnd* ConstructHtmlTextVisualizerWnd(AdhocHtmlTextVisualizerWnd* window, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
  {
    ConstructVisualizerWnd((AdhocVisualizerWnd*) window, new UiHtmlTextVisualizerView(window), model, controller, frame, &DestroyHtmlTextVisualizerWnd);
    // The child at 104 is created with no class name, and DestroyHtmlTextVisualizerWnd destroys it
    // before the base slots.
    CreateWindowObject((CWnd*) ((byte*) window + 104), (CWnd*) window, null, null);
    return window;
  }

  private static unsafe void DestroyHtmlTextVisualizerWnd(CWnd* window)
  {
    DestroyHtmlWnd((AdhocHtmlWnd*) ((byte*) window + 104));
    DestroyVisualizerWnd(window);
  }

  /// <summary>
  /// The frame's simple button at 116 is created hidden, with its image list; its command id 1 is
  /// the frame's refresh. The hosted visualizer window at 112 is made by FrameVisualizerOnChange.
  /// </summary>
  internal static unsafe AdhocFrameWnd* ConstructFrameWnd(AdhocFrameWnd* window, P5AdhocFrame model, AdhocController controller, AdhocContainerWnd* owner)
  {
    // The owning container serves as both container and parent window.
    ConstructItemWnd((AdhocVisualItemWnd*) window, new UiAdhocFrameView(window), model, controller, owner, (CWnd*) owner, FrameGetMessageMap(window), &DestroyFrameWnd);
    AdhocSimpleButton* button = (AdhocSimpleButton*) ((byte*) window + 116);
    // The image list inside the button, at offset 24, is created before the button window.
    CreateImageList((CImageList*) ((byte*) button + 24));
    CreateWindowObject((CWnd*) button, (CWnd*) window, null, null, 1U);
    HideButton(button);
    // Must come after ConstructItemWnd, because it reads the model handle at 88 and the controller
    // handle stored there.
    FrameVisualizerOnChange(window);
    return window;
  }

  private static unsafe void DestroyFrameWnd(CWnd* window)
  {
    DestroySimpleButton((AdhocSimpleButton*) ((byte*) window + 116));
    FreeAdhocFrameRoot((GCRootAdhocFrame*) ((byte*) window + 88));
    // The button and the frame's model root are released first, then the shared slots and the
    // memory.
    DestroyItemWnd(window);
  }

  /// <summary>
  /// The frame's visualizer changed: the hosted window goes and one for the current visualizer is
  /// made.
  /// </summary>
  internal static unsafe void FrameVisualizerOnChange(AdhocFrameWnd* frame)
  {
    AdhocVisualizerWnd* hosted = GetVisualizerWindow(frame);
    // The old hosted window is destroyed before the new one is made.
    if (hosted != null)
      DestroyWindowObject((CWnd*) hosted);
    // If no factory accepts the visualizer, 0 is stored at 112 and the frame hosts no visualizer
    // window.
    P5AdhocFrame model = GetAdhocFrameRootTarget((GCRootAdhocFrame*) ((byte*) frame + 88));
    *(int*) ((byte*) frame + 112) = (int) CreateVisualizerWnd(model.GetVisualizer(), GetItemController((AdhocVisualItemWnd*) frame), frame);
  }

  /// <summary>
  /// The panel keeps a second handle to its model at 108; its children are laid out at once.
  /// </summary>
  internal static unsafe AdhocStackPanelWnd* ConstructStackPanelWnd(AdhocStackPanelWnd* window, P5AdhocStackPanel model, AdhocController controller, AdhocContainerWnd* owner)
  {
    ConstructItemWnd((AdhocVisualItemWnd*) window, new UiAdhocStackPanelView(window), model, controller, owner, (CWnd*) owner, GetItemMessageMap((AdhocVisualItemWnd*) window), &DestroyStackPanelWnd);
    SetHandle((byte*) window + 108, model);
    // Child windows are built first and arranged afterwards, because arranging finds each child
    // window by its model.
    BuildChildren((AdhocContainerWnd*) window, model.GetChildren(), controller);
    ArrangeChildren(window);
    return window;
  }

  private static unsafe void DestroyStackPanelWnd(CWnd* window)
  {
    FreeHandle((GCRootItemObject*) ((byte*) window + 108));
    DestroyItemWnd(window);
  }

  internal static unsafe AdhocGridWnd* ConstructGridWnd(AdhocGridWnd* window, P5AdhocGrid model, AdhocController controller, AdhocContainerWnd* owner)
  {
    // A grid builds its children but does not position them here.
    ConstructItemWnd((AdhocVisualItemWnd*) window, new UiAdhocGridView(window), model, controller, owner, (CWnd*) owner, GetItemMessageMap((AdhocVisualItemWnd*) window), &DestroyItemWnd);
    BuildChildren((AdhocContainerWnd*) window, model.GetItems(), controller);
    return window;
  }

  /// <summary>
  /// Each page's content becomes a child window; only the selected page's is shown.
  /// </summary>
  internal static unsafe AdhocPageControlWnd* ConstructPageControlWnd(AdhocPageControlWnd* window, P5AdhocPageControl model, AdhocController controller, AdhocContainerWnd* owner)
  {
    ConstructItemWnd((AdhocVisualItemWnd*) window, new UiAdhocPageControlView(window), model, controller, owner, (CWnd*) owner, GetItemMessageMap((AdhocVisualItemWnd*) window), &DestroyItemWnd);
    // The page models are mapped to their contents, so each page becomes the window of its content
    // item.
    BuildChildren((AdhocContainerWnd*) window, model.GetPages().Select(page => page.GetContent()), controller);
    // Runs after the pages are built, so their windows can be found and shown or hidden.
    PageControlSelectedIndexOnChange(window);
    return window;
  }

  private static unsafe void BuildChildren(AdhocContainerWnd* container, IEnumerable<P5AdhocVisualItem> items, AdhocController controller)
  {
    // The returned window is not kept. Children are found later through the container's child
    // windows, and an item that no factory accepts gets no window, which later look-ups return as
    // null.
    foreach (P5AdhocVisualItem item in items)
      CreateItemWnd(item, controller, container);
  }

  /// <summary>
  /// The view window has no container; its owner is the report window, kept at 116 at pointer
  /// width, and its content's window is the root item window at 112.
  /// </summary>
  internal static unsafe AdhocViewWnd* ConstructViewWnd(AdhocViewWnd* window, P5AdhocView model, AdhocController controller, AdhocReportWnd* report)
  {
    // Passing null as container and the report as owner makes the view a child of the report
    // window.
    ConstructItemWnd((AdhocVisualItemWnd*) window, new UiAdhocViewView(window), model, controller, null, (CWnd*) report, GetItemMessageMap((AdhocVisualItemWnd*) window), &DestroyItemWnd);
    *(AdhocReportWnd**) ((byte*) window + 116) = report;
    *(int*) ((byte*) window + 112) = (int) CreateItemWnd(model.GetContent(), controller, (AdhocContainerWnd*) window);
    return window;
  }

  /// <summary>
  /// Report handle 9556, report view handle 9560; a view window per report view, the first one
  /// current (9568) and the others hidden.
  /// </summary>
  internal static unsafe AdhocReportWnd* ConstructReportWnd(AdhocReportWnd* window, P5AdhocReport report, AdhocController controller, CWnd* parent)
  {
    // Both handles are stored before the window is created.
    SetHandle((byte*) window + 9556, report);
    SetHandle((byte*) window + 9560, new UiAdhocReportView(window));
    CreateWindowObject((CWnd*) window, parent, GetReportMessageMap(), &DestroyReportWnd);
    // The views are built after the report window exists, because each view window is its child.
    foreach (P5AdhocView view in report.GetViews())
    {
      AdhocViewWnd* viewWnd = ConstructViewWnd((AdhocViewWnd*) @new((uint) sizeof(AdhocViewWnd)), view, controller, window);
      // Only the first view finds no current view, so with three views the first becomes current
      // and the other two are hidden.
      if (GetCurrentView(window) == null)
        *(AdhocViewWnd**) ((byte*) window + 9568) = viewWnd;
      else
        Hide((AdhocVisualItemWnd*) viewWnd);
    }
    return window;
  }

  private static unsafe void DestroyReportWnd(CWnd* window)
  {
    // Frees the report model and report view handles, then the window memory.
    FreeHandle((GCRootItemObject*) ((byte*) window + 9556));
    FreeHandle((GCRootItemView*) ((byte*) window + 9560));
    delete(window);
  }

  internal const uint ReportUiControlBarId = 39106U;

  /// <summary>
  /// The report UI frame, a top-level window, with its control bar at 2280.
  /// </summary>
  internal static unsafe AdhocReportUi* ConstructReportUi(AdhocReportUi* frame)
  {
    // Created with no parent, which makes it top-level; its destroy callback only deletes the
    // memory.
    CreateWindowObject((CWnd*) frame, null, null, &DeleteWindow);
    // The control bar at 2280 is a child of the frame and is created with ReportUiControlBarId as
    // its id.
    CreateWindowObject((CWnd*) ((byte*) frame + 2280), (CWnd*) frame, null, null, ReportUiControlBarId);
    return frame;
  }

  private static unsafe void DeleteWindow(CWnd* window) => delete(window);

  private static unsafe AdhocVisualItemWnd* FindChildItemWnd(void* container, object model)
  {
    // Walks child windows from index 0 until one holds the same model instance or GetChildWindow
    // returns null, so an unknown model gives null.
    for (int k = 0; ; k++)
    {
      CWnd* child = GetChildWindow((CWnd*) container, k);
      if (child == null || GetItemModel((AdhocVisualItemWnd*) child) == model)
        return (AdhocVisualItemWnd*) child;
    }
  }

  internal static unsafe AdhocVisualItemWnd* FindStackPanelItemWnd(void* stackPanel, P5AdhocVisualItem model) => FindChildItemWnd(stackPanel, model);

  internal static unsafe AdhocVisualItemWnd* FindGridItemWnd(AdhocGridWnd* grid, P5AdhocVisualItem model) => FindChildItemWnd(grid, model);

  /// <summary>
  /// The view look-up searches the report window's own child windows.
  /// </summary>
  internal static unsafe AdhocViewWnd* FindViewWnd(void* report, P5AdhocView model) => (AdhocViewWnd*) FindChildItemWnd(report, model);

  internal static unsafe AdhocVisualItemWnd* FindPageContentWnd(AdhocPageControlWnd* pageControl, P5AdhocPageControlPage page) => FindChildItemWnd(pageControl, page.GetContent());

  internal static unsafe void ComboBoxSelectedIndexOnChange(AdhocComboBoxVisualizerWnd* window)
  {
    AdhocComboBoxVisualizer model = (AdhocComboBoxVisualizer) GetVisualizerModel((AdhocVisualizerWnd*) window);
    // Sends the model's selected index as wParam to the child control's handle at 136.
    SendMessageW((HWND__*) *(int*) ((byte*) window + 136), 0x14EU, (uint) model.GetSelectedIndex(), 0);
  }

  internal static unsafe void TabControlSelectedIndexOnChange(AdhocTabControlVisualizerWnd* window)
  {
    SimpleTabsVisualizer model = (SimpleTabsVisualizer) GetVisualizerModel((AdhocVisualizerWnd*) window);
    SendMessageW((HWND__*) *(int*) ((byte*) window + 136), 0x130CU, (uint) model.GetSelectedIndex(), 0);
  }

  internal static unsafe void PageControlSelectedIndexOnChange(AdhocPageControlWnd* window)
  {
    P5AdhocPageControl model = (P5AdhocPageControl) GetItemModel((AdhocVisualItemWnd*) window);
    for (int k = 0; k < model.GetPages().GetCount(); k++)
    {
      AdhocVisualItemWnd* content = FindPageContentWnd(window, model.GetPages()[k]);
      // A page whose content has no window is skipped rather than shown or hidden.
      if (content == null)
        continue;
      if (k == model.GetSelectedIndex())
        Show(content);
      else
        Hide(content);
    }
  }

  internal static unsafe void ArrangeVertical(AdhocStackPanelWnd* panel) => ArrangeStack(panel, true);

  internal static unsafe void ArrangeHorizontal(AdhocStackPanelWnd* panel) => ArrangeStack(panel, false);

  /// <summary>
  /// The child windows, in model order, share the panel's client area equally.
  /// </summary>
  private static unsafe void ArrangeStack(AdhocStackPanelWnd* panel, bool vertical)
  {
    P5AdhocList<P5AdhocVisualItem> children = ((P5AdhocStackPanel) GetItemModel((AdhocVisualItemWnd*) panel)).GetChildren();
    CRect area;
    GetItemClientRect((AdhocVisualItemWnd*) panel, &area);
    // With no children the loop does not run, so the division below never sees a zero count.
    int count = children.GetCount();
    for (int k = 0; k < count; k++)
    {
      AdhocVisualItemWnd* child = FindStackPanelItemWnd(panel, children[k]);
      // A child with no window is skipped but keeps its share, because count still includes it.
      if (child == null)
        continue;
      CRect rect = area;
      if (vertical)
      {
        // Slice edges come from integer division and leave no gaps: with a bottom of 100 and 3
        // children the slices are 0-33, 33-66 and 66-100. With a bottom of 300 they are 0-100,
        // 100-200 and 200-300.
        rect.top = area.bottom * k / count;
        rect.bottom = area.bottom * (k + 1) / count;
      }
      else
      {
        rect.left = area.right * k / count;
        rect.right = area.right * (k + 1) / count;
      }
      // Passes the panel as the new container value stored at offset 96.
      SetPosition(child, (int) panel, rect);
    }
  }

  /// <summary>
  /// Stores the container at 96 and moves the window to the rectangle.
  /// </summary>
  internal static unsafe void SetPosition(AdhocVisualItemWnd* item, int container, CRect rect)
  {
    *(int*) ((byte*) item + 96) = container;
    // SetWindowPos takes a width and a height, so they are computed as right minus left and bottom
    // minus top.
    SetWindowPos((CWnd*) item, 0, rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top, 20U);
  }
}
