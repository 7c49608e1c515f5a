internal partial class Module1 {
    /// <summary>
    /// Returns false for a null model; otherwise it returns true when the model's runtime type is
    /// P5ProceduralReportVisualizer or any subclass, since IsAssignableFrom also accepts derived
    /// types.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CanCreate(AdhocProceduralReportVisualizerWndFactory* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.AdhocVisualizer model) { bool canCreate; if (object.ReferenceEquals(null, model)) { canCreate = false; } else { canCreate = typeof(Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5ProceduralReportVisualizer).IsAssignableFrom(model.GetType()); } return canCreate; }
    /// <summary>
    /// Acts only when the window handle stored at offset 2312 is a live window and nID equals the
    /// dialog control ID of the control bar embedded at offset 2280. Code 0 toggles that bar and
    /// code -1 refreshes its command UI through pExtra; both return 1 to mark the message as
    /// handled. Any other case returns 0 so the message can be routed elsewhere.
    /// </summary>
    internal static unsafe int OnCmdMsg(AdhocReportUi* self, uint nID, int nCode, void* pExtra) { if (IsWindow(*(int*)((nint)self + 2312)) != 0 && (int)nID == GetDlgCtrlID((CWnd*)((nint)self + 2280))) { if (nCode == 0) { ToggleControlBar((AdhocFrameBase*)self, (CBCGPControlBar*)((nint)self + 2280)); return 1; } if (nCode == -1) { UpdateControlBarCmdUI((AdhocFrameBase*)self, (CBCGPControlBar*)((nint)self + 2280), (CCmdUI*)pExtra); return 1; } } return 0; }
    internal static unsafe uint GetMenuResourceId(AdhocReportUi* self) { return 39104u; }
    internal static unsafe uint GetToolBarResourceId(AdhocReportUi* self) { return 39105u; }
    /// <summary>
    /// Returns 0 no matter what the base tab window creation does.
    /// </summary>
    internal static unsafe int OnCreate(AdhocReportWnd* self, tagCREATESTRUCTW* lpCreateStruct) { TabWndOnCreate((CBCGPTabWnd*)self, lpCreateStruct); return 0; }
    /// <summary>
    /// The base tab window is resized first, so AdjustViewLayout works with the new client size.
    /// </summary>
    internal static unsafe void OnSize(AdhocReportWnd* self, uint nType, int cx, int cy) { TabWndOnSize((CBCGPTabWnd*)self, nType, cx, cy); AdjustViewLayout(self); }
    /// <summary>
    /// The int at offset 9556 is turned back into a GCHandle and its target is cast to the report.
    /// Converting a zero handle throws InvalidOperationException, and a target of another type
    /// makes the cast throw.
    /// </summary>
    internal static unsafe Dorlalix.P5.Adhoc.Kernel.Impl.P5AdhocReport GetReport(AdhocReportWnd* self) { nint handlePtr = new System.IntPtr(*(int*)((nint)self + 9556)); System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePtr; return (Dorlalix.P5.Adhoc.Kernel.Impl.P5AdhocReport)handle.Target; }
    /// <summary>
    /// Uses the same handle-to-object pattern as GetReport, reading the slot at offset 9560
    /// instead.
    /// </summary>
    internal static unsafe Dorlalix.P5.Adhoc.Ui.Mvc.IAdhocReportView GetReportView(AdhocReportWnd* self) { nint handlePtr = new System.IntPtr(*(int*)((nint)self + 9560)); System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePtr; return (Dorlalix.P5.Adhoc.Ui.Mvc.IAdhocReportView)handle.Target; }
    internal static unsafe AdhocViewWnd* GetCurrentView(AdhocReportWnd* self) { return *(AdhocViewWnd**)((nint)self + 9568); }
    internal static unsafe void OnViewInserted(AdhocReportWnd* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocView view) { }
    internal static unsafe void OnViewRemoved(AdhocReportWnd* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocView view) { }
    internal static unsafe void OnViewsCleared(AdhocReportWnd* self) { }
    /// <summary>
    /// The first byte acts as an ownership flag: the temporary directory at offset 4 is destroyed
    /// and freed only when that flag is nonzero and the pointer is not null. Otherwise the object
    /// is left alone.
    /// </summary>
    internal static unsafe void ReleaseResourcesDirectory(AdhocResourcesDirectory* self) { if (*(byte*)self != 0) { TemporaryDirectory* directory = *(TemporaryDirectory**)((nint)self + 4); if (directory != null) { DestroyTemporaryDirectory(directory); delete((void*)directory); } } }
    /// <summary>
    /// Both handles are read from the same slot at offset 108, which holds the stack panel model.
    /// Nothing is arranged when the panel has no children; a Vertical orientation stacks them
    /// vertically, and every other orientation stacks them horizontally.
    /// </summary>
    internal static unsafe void ArrangeChildren(AdhocStackPanelWnd* self) { nint orientationHandlePtr; nint childrenHandlePtr = new System.IntPtr(*(int*)((nint)self + 108)); System.Runtime.InteropServices.GCHandle orientationHandle; System.Runtime.InteropServices.GCHandle childrenHandle = (System.Runtime.InteropServices.GCHandle)childrenHandlePtr; if (((Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocStackPanel)childrenHandle.Target).GetChildren().GetCount() > 0) { orientationHandlePtr = new System.IntPtr(*(int*)((nint)self + 108)); orientationHandle = (System.Runtime.InteropServices.GCHandle)orientationHandlePtr; if (((Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocStackPanel)orientationHandle.Target).GetOrientation() == Dorlalix.P5.Adhoc.Kernel.Impl.Visual.StackPanelOrientation.Vertical) { ArrangeVertical(self); } else { ArrangeHorizontal(self); } } }
    internal static unsafe void OnChildAdded(AdhocStackPanelWnd* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocVisualItem item) { }
    internal static unsafe void OnChildRemoved(AdhocStackPanelWnd* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocVisualItem item) { }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CanCreate(AdhocStackPanelWndFactory* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocVisualItem model) { bool canCreate; if (object.ReferenceEquals(null, model)) { canCreate = false; } else { canCreate = typeof(Dorlalix.P5.Adhoc.Kernel.Impl.Visual.P5AdhocStackPanel).IsAssignableFrom(model.GetType()); } return canCreate; }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CanCreate(AdhocTabControlVisualizerWndFactory* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.AdhocVisualizer model) { bool canCreate; if (object.ReferenceEquals(null, model)) { canCreate = false; } else { canCreate = typeof(Dorlalix.P5.Adhoc.Kernel.Impl.Visual.SimpleTabsVisualizer).IsAssignableFrom(model.GetType()); } return canCreate; }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CanCreate(AdhocTableVisualizerWndFactory* self, Dorlalix.P5.Adhoc.Kernel.Impl.Visual.AdhocVisualizer model) { bool canCreate; if (object.ReferenceEquals(null, model)) { canCreate = false; } else { canCreate = typeof(Dorlalix.P5.Adhoc.Kernel.Impl.Visual.AdhocTableVisualizer).IsAssignableFrom(model.GetType()); } return canCreate; }
    internal static unsafe AdhocReportWnd* GetReportWnd(AdhocViewWnd* self) { return *(AdhocReportWnd**)((nint)self + 116); }
    internal static unsafe void OnViewChanged(AdhocViewWnd* self) { }
    /// <summary>
    /// The root item pointer is stored as a 32-bit int at offset 112 and is cast straight to a
    /// pointer.
    /// </summary>
    internal static unsafe AdhocVisualItemWnd* GetRootItemWnd(AdhocViewWnd* self) { return (AdhocVisualItemWnd*)*(int*)((nint)self + 112); }
    /// <summary>
    /// Passes the value stored at offset 96 as the extra first argument of the three-argument
    /// overload.
    /// </summary>
    internal static unsafe void SetPosition(AdhocVisualItemWnd* self, CRect rect) { SetPosition(self, *(int*)((nint)self + 96), rect); }
    /// <summary>
    /// The byte at offset 104 caches whether the window is visible, so ShowWindow with 5 (show) is
    /// called only when that flag is clear. The flag is then set to 1.
    /// </summary>
    internal static unsafe void Show(AdhocVisualItemWnd* self) { if (*(byte*)((nint)self + 104) == 0) { ShowWindow((CWnd*)self, 5); *(sbyte*)((nint)self + 104) = 1; } }
    /// <summary>
    /// Mirrors Show: ShowWindow with 0 (hide) is called only when the flag is set, and the flag is
    /// then cleared.
    /// </summary>
    internal static unsafe void Hide(AdhocVisualItemWnd* self) { if (*(byte*)((nint)self + 104) != 0) { ShowWindow((CWnd*)self, 0); *(sbyte*)((nint)self + 104) = 0; } }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsShown(AdhocVisualItemWnd* self) { return *(byte*)((nint)self + 104) != 0; }
    /// <summary>
    /// Only width and height are given; the insert-after, x and y arguments are all zero.
    /// </summary>
    internal static unsafe void Resize(AdhocVisualItemWnd* self, int width, int height) { SetWindowPos((CWnd*)self, 0, 0, 0, width, height, 790u); }
}
