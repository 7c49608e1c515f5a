/*
 * Adapts a native view window to IAdhocViewView. GetModel returns the P5AdhocVisualItem held by
 * the GCHandle at offset 88, GetOwner returns null, and ContentOnChange does nothing.
 */
using System;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;


namespace Dorlalix.P5.Adhoc.Ui.Mvc {
    public sealed class UiAdhocViewView : IAdhocViewView {
        unsafe private global::AdhocViewWnd* wnd;

        unsafe public UiAdhocViewView(global::AdhocViewWnd* wnd) {
            this.wnd = wnd;
        }

        public unsafe P5AdhocVisualItem GetModel() {
            // A zero value here makes the conversion throw InvalidOperationException.
            IntPtr h = new IntPtr(*(int*)((int)wnd + 88));
            System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)h;
            return (P5AdhocVisualItem)gcHandle.Target;
        }

        public IAdhocContainerView GetOwner() {
            return null;
        }

        public void ContentOnChange() {

        }
    }
}
