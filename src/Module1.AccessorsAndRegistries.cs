/*
 * Reads fields that native item and visualizer windows keep at fixed byte offsets, turning stored
 * GCHandles back into their managed model, view and controller. It also maintains two growable
 * native arrays of factory pointers. Each array holder keeps its data pointer at byte 0, count at
 * 4, capacity at 8 and grow step at 12. The Add methods grow the array through the Grow methods,
 * which copy entries with the Copy methods, and the Free methods release the storage.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Ui.Mvc;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
  /// <summary>
  /// Item window layout as read here: window handle at 32, view handle at 84, model at 88,
  /// controller at 92, container pointer at 96 and owner pointer at 100.
  /// </summary>
  internal static unsafe P5AdhocVisualItem GetItemModel(AdhocVisualItemWnd* i)
  {
    IntPtr p = new IntPtr(*(int*) ((byte*) i + 88));
    GCHandle s = (GCHandle) p;
    return (P5AdhocVisualItem) s.Target;
  }

  internal static unsafe IAdhocVisualItemView GetItemView(AdhocVisualItemWnd* i)
  {
    IntPtr p = new IntPtr(*(int*) ((byte*) i + 84));
    GCHandle s = (GCHandle) p;
    return (IAdhocVisualItemView) s.Target;
  }

  internal static unsafe AdhocController GetItemController(AdhocVisualItemWnd* i)
  {
    IntPtr p = new IntPtr(*(int*) ((byte*) i + 92));
    GCHandle s = (GCHandle) p;
    return (AdhocController) s.Target;
  }

  internal static unsafe AdhocContainerWnd* GetItemContainer(AdhocVisualItemWnd* i) => (AdhocContainerWnd*) *(int*) ((byte*) i + 96);

  internal static unsafe CWnd* GetItemOwner(AdhocVisualItemWnd* i) => (CWnd*) *(int*) ((byte*) i + 100);

  internal static unsafe CRect* GetItemClientRect(AdhocVisualItemWnd* i, CRect* rect)
  {
    // Fills the caller's rectangle from the window handle at byte 32 and returns the same pointer,
    // so the call can be chained.
    Module1.GetClientRect((HWND__*) *(int*) ((byte*) i + 32), (tagRECT*) rect);
    return rect;
  }

  /// <summary>
  /// Puts red in the low byte, green in the next and blue above them. For R 0x12, G 0x34 and B 0x56
  /// the result is 0x00563412.
  /// </summary>
  internal static uint ToColorRef(AdhocColor color) => ((uint) color.GetB() << 8 | color.GetG()) << 8 | color.GetR();

  internal static unsafe int EraseItemBackground(AdhocVisualItemWnd* i, CDC* pDC) => 1;

  internal static unsafe AFX_MSGMAP* GetItemMessageMap(AdhocVisualItemWnd* i) => Module1.GetVisualItemMessageMap();

  internal static unsafe void AddViewFactory(AdhocViewFactoryHolder* i, IAdhocViewFactory* factory)
  {
    // For example, with count 3 and capacity 3, GrowViewFactories is asked for room for 4. With
    // capacity 8 no growth is needed and the pointer goes straight into slot 3.
    uint count = (uint) *(int*) ((byte*) i + 4);
    // The array grows only when the count has reached capacity. If that fails, the call passes
    // E_OUTOFMEMORY to ThrowOleExceptionFromHR before anything is written.
    if (count >= (uint) *(int*) ((byte*) i + 8) && !Module1.GrowViewFactories((ATL.ViewFactoryArray*) i, count + 1U))
      Module1.ThrowOleExceptionFromHR(-2147024882);
    // The slot address is the data pointer plus four bytes per stored entry. The count is raised
    // only after the pointer is written.
    IAdhocViewFactory** slot = (IAdhocViewFactory**) (count * 4U + (uint) *(int*) i);
    if (slot != null)
      *(int*) slot = (int) factory;
    *(int*) ((byte*) i + 4) = *(int*) ((byte*) i + 4) + 1;
  }

  [DebuggerStepThrough]
  internal static unsafe void FreeHandle(GCRootItemView* i)
  {
    // The slot must hold a live handle. Freeing removes the handle's root on the object, and the
    // slot is reset to zero so it no longer names a freed handle.
    IntPtr p = new IntPtr(*(int*) i);
    GCHandle s = (GCHandle) p;
    s.Free();
    *(int*) i = 0;
  }

  [DebuggerStepThrough]
  internal static unsafe void FreeHandle(GCRootItemObject* i)
  {
    IntPtr p = new IntPtr(*(int*) i);
    GCHandle s = (GCHandle) p;
    s.Free();
    *(int*) i = 0;
  }

  internal static unsafe void FreeViewFactories(ATL.ViewFactoryArray* i)
  {
    // Only the storage block is released. Neither the data pointer nor the count is reset, and the
    // factories it pointed to are left alone.
    uint data = (uint) *(int*) i;
    if (data == 0U)
      return;
    Module1.free((void*) data);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool GrowViewFactories(ATL.ViewFactoryArray* i, uint nNewSize)
  {
    uint capacity = (uint) *(int*) ((byte*) i + 8);
    if (nNewSize > capacity)
    {
      if (*(void**) i == null)
      {
        // Returns true with no change when the capacity already covers nNewSize. An empty array is
        // sized to the larger of nNewSize and the grow step: step 0 and nNewSize 1 give 1 slot,
        // and step 10 gives 10. If calloc fails, the pointer stays null and the capacity is
        // unchanged.
        uint growStep = (uint) *(int*) ((byte*) i + 12);
        uint size = growStep <= nNewSize ? nNewSize : growStep;
        void* data = Module1.calloc(size, 4U);
        *(void**) i = data;
        if (data == null)
          return false;
        *(int*) ((byte*) i + 8) = (int) size;
      }
      else
      {
        uint growStep = (uint) *(int*) ((byte*) i + 12);
        if (growStep == 0U)
        {
          // With no fixed step, the array grows by one eighth of the count, clamped to 4..1024.
          // Count 16 gives 4, count 40 gives 5 and count 16000 gives 1024.
          uint eighth = (uint) *(int*) ((byte*) i + 4) >> 3;
          growStep = eighth >= 4U ? (eighth <= 1024U ? eighth : 1024U) : 4U;
        }
        uint grown = growStep + capacity;
        // Example: capacity 4, count 4, nNewSize 5 and step 0 give a step of 4, so the new
        // capacity is 8. If this allocation fails, the old array stays in place.
        uint newCapacity = nNewSize >= grown ? nNewSize : grown;
        IAdhocViewFactory** newData = (IAdhocViewFactory**) Module1.calloc(newCapacity, 4U);
        if (newData == null)
          return false;
        // Entries are copied before the old block is freed, and the holder switches to the new
        // block and capacity only afterwards.
        Module1.CopyViewFactories(newData, (IAdhocViewFactory**) *(int*) i, (uint) *(int*) ((byte*) i + 4));
        Module1.free((void*) *(int*) i);
        *(int*) i = (int) newData;
        *(int*) ((byte*) i + 8) = (int) newCapacity;
      }
    }
    return true;
  }

  internal static unsafe void CopyViewFactories(IAdhocViewFactory** pDest, IAdhocViewFactory** pSrc, uint nElements)
  {
    uint num = nElements * 4U;
    // The destination size and the byte count are both nElements times four. Results 0 and 80 are
    // accepted, 12 raises a memory exception and any other result raises an invalid argument
    // exception.
    switch (Module1.memmove_s((void*) pDest, num, (void*) pSrc, num))
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AfxThrowMemoryException();
        break;
      default:
        Module1.AfxThrowInvalidArgException();
        break;
    }
  }

  internal static unsafe CRect* GetVisualizerClientRect(AdhocVisualizerWnd* i, CRect* rect)
  {
    Module1.GetClientRect((HWND__*) *(int*) ((byte*) i + 32), (tagRECT*) rect);
    return rect;
  }

  internal static unsafe AdhocVisualizer GetVisualizerModel(AdhocVisualizerWnd* i)
  {
    // Visualizer window layout differs from item windows: view handle at 88, model at 92,
    // controller at 96 and frame pointer at 100, with the window handle still at 32.
    IntPtr p = new IntPtr(*(int*) ((byte*) i + 92));
    GCHandle s = (GCHandle) p;
    return (AdhocVisualizer) s.Target;
  }

  internal static unsafe IAdhocVisualizerView GetVisualizerView(AdhocVisualizerWnd* i)
  {
    IntPtr p = new IntPtr(*(int*) ((byte*) i + 88));
    GCHandle s = (GCHandle) p;
    return (IAdhocVisualizerView) s.Target;
  }

  internal static unsafe AdhocController GetVisualizerController(AdhocVisualizerWnd* i)
  {
    IntPtr p = new IntPtr(*(int*) ((byte*) i + 96));
    GCHandle s = (GCHandle) p;
    return (AdhocController) s.Target;
  }

  internal static unsafe AdhocFrameWnd* GetVisualizerFrame(AdhocVisualizerWnd* i) => (AdhocFrameWnd*) *(int*) ((byte*) i + 100);

  internal static unsafe void AddVisualizerWndFactory(AdhocVisualizerWndFactoryHolder* i, IAdhocVisualizerWndFactory* factory)
  {
    uint count = (uint) *(int*) ((byte*) i + 4);
    if (count >= (uint) *(int*) ((byte*) i + 8) && !Module1.GrowVisualizerWndFactories((ATL.VisualizerWndFactoryArray*) i, count + 1U))
      Module1.ThrowOleExceptionFromHR(-2147024882);
    IAdhocVisualizerWndFactory** slot = (IAdhocVisualizerWndFactory**) (count * 4U + (uint) *(int*) i);
    if (slot != null)
      *(int*) slot = (int) factory;
    *(int*) ((byte*) i + 4) = *(int*) ((byte*) i + 4) + 1;
  }

  [DebuggerStepThrough]
  internal static unsafe void FreeHandle(GCRootVisualizerView* i)
  {
    IntPtr p = new IntPtr(*(int*) i);
    GCHandle s = (GCHandle) p;
    s.Free();
    *(int*) i = 0;
  }

  [DebuggerStepThrough]
  internal static unsafe void FreeHandle(GCRootVisualizerObject* i)
  {
    IntPtr p = new IntPtr(*(int*) i);
    GCHandle s = (GCHandle) p;
    s.Free();
    *(int*) i = 0;
  }

  internal static unsafe void FreeVisualizerWndFactories(ATL.VisualizerWndFactoryArray* i)
  {
    uint data = (uint) *(int*) i;
    if (data == 0U)
      return;
    Module1.free((void*) data);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool GrowVisualizerWndFactories(ATL.VisualizerWndFactoryArray* i, uint nNewSize)
  {
    // Follows GrowViewFactories step for step. The first size is the larger of nNewSize and the
    // grow step, and later growth adds the step, or else one eighth of the count clamped to
    // 4..1024.
    uint capacity = (uint) *(int*) ((byte*) i + 8);
    if (nNewSize > capacity)
    {
      if (*(void**) i == null)
      {
        uint growStep = (uint) *(int*) ((byte*) i + 12);
        uint size = growStep <= nNewSize ? nNewSize : growStep;
        void* data = Module1.calloc(size, 4U);
        *(void**) i = data;
        if (data == null)
          return false;
        *(int*) ((byte*) i + 8) = (int) size;
      }
      else
      {
        uint growStep = (uint) *(int*) ((byte*) i + 12);
        if (growStep == 0U)
        {
          uint eighth = (uint) *(int*) ((byte*) i + 4) >> 3;
          growStep = eighth >= 4U ? (eighth <= 1024U ? eighth : 1024U) : 4U;
        }
        uint grown = growStep + capacity;
        uint newCapacity = nNewSize >= grown ? nNewSize : grown;
        IAdhocVisualizerWndFactory** newData = (IAdhocVisualizerWndFactory**) Module1.calloc(newCapacity, 4U);
        if (newData == null)
          return false;
        Module1.CopyVisualizerWndFactories(newData, (IAdhocVisualizerWndFactory**) *(int*) i, (uint) *(int*) ((byte*) i + 4));
        Module1.free((void*) *(int*) i);
        *(int*) i = (int) newData;
        *(int*) ((byte*) i + 8) = (int) newCapacity;
      }
    }
    return true;
  }

  internal static unsafe void CopyVisualizerWndFactories(IAdhocVisualizerWndFactory** pDest, IAdhocVisualizerWndFactory** pSrc, uint nElements)
  {
    uint num = nElements * 4U;
    switch (Module1.memmove_s((void*) pDest, num, (void*) pSrc, num))
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AfxThrowMemoryException();
        break;
      default:
        Module1.AfxThrowInvalidArgException();
        break;
    }
  }

  /// <summary>
  /// Registers FreeFactoryRegistries to run at module exit through the managed atexit list.
  /// </summary>
  internal static unsafe void RegisterExitHandler() => Module1._atexit_m((delegate*<void>) &Module1.FreeFactoryRegistries);
}
