/*
 * Adapts a native report window to IAdhocReportView. GetModel reads a GCHandle from the window at
 * offset 9556 and returns its P5AdhocReport target. GetViewView first uses Module1 to locate the
 * child window for a view model, then unwraps the GCHandle held in that child. The constructor
 * stores the window pointer without freeing it, so the window must stay valid for every call.
 */
using System;
using Dorlalix.P5.Adhoc.Kernel.Impl;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;


namespace Dorlalix.P5.Adhoc.Ui.Mvc {
    public sealed class UiAdhocReportView : IAdhocReportView {
        unsafe private global::AdhocReportWnd* wnd;

        unsafe public UiAdhocReportView(global::AdhocReportWnd* wnd) {
            this.wnd = wnd;
        }

        public unsafe P5AdhocReport GetModel() {
            IntPtr h = new IntPtr(*(int*)((int)wnd + 9556));
            System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)h;
            return (P5AdhocReport)gcHandle.Target;
        }

        public unsafe IAdhocViewView GetViewView(P5AdhocView viewModel) {
            IntPtr h;
            // Module1.FindViewWnd resolves the child window for this view model; its handle sits at
            // offset 84.
            global::AdhocVisualItemWnd* adhocVisualItemPtr = (global::AdhocVisualItemWnd*)global::Module1.FindViewWnd(wnd, viewModel);
            h = new IntPtr(*(int*)((int)adhocVisualItemPtr + 84));
            System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)h;
            // The cast throws InvalidCastException if the handle's target does not implement
            // IAdhocViewView.
            return (IAdhocViewView)gcHandle.Target;
        }

        public void ViewOnAdd(P5AdhocView view) {

        }

        public void ViewOnRemove(P5AdhocView view) {

        }

        public void DefaultViewOnChange() {

        }
    }
}
