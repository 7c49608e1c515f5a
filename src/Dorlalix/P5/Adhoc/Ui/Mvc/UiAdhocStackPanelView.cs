/*
 * Adapts a native stack panel window to IAdhocStackPanelView by recovering managed objects from
 * GCHandles stored in native memory. GetModel reads the handle at offset 88 of the panel window
 * itself. GetItemView asks Module1 for the child window that matches an item model and reads the
 * handle stored in that child. The item add and remove notifications have empty bodies.
 */
using System;
using Dorlalix.P5.Adhoc.Kernel.Impl;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;

namespace Dorlalix.P5.Adhoc.Ui.Mvc {
    public sealed class UiAdhocStackPanelView : IAdhocStackPanelView {
        unsafe private global::AdhocStackPanelWnd* wnd;

        unsafe public UiAdhocStackPanelView(global::AdhocStackPanelWnd* wnd) {
            this.wnd = wnd;
        }

        public unsafe P5AdhocVisualItem GetModel() {
            IntPtr h = new IntPtr(*(int*)((int)wnd + 88));
            System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)h;
            // Throws InvalidCastException if the handle targets anything other than a
            // P5AdhocVisualItem.
            return (P5AdhocVisualItem)gcHandle.Target;
        }

        public void ItemOnAdd(P5AdhocVisualItem item) {

        }

        public void ItemOnRemove(P5AdhocVisualItem item) {

        }

        public unsafe IAdhocVisualItemView GetItemView(P5AdhocVisualItem itemModel) {
            IntPtr h;
            // Module1.FindStackPanelItemWnd finds the child item window; the handle at offset 84
            // must target an IAdhocVisualItemView or the cast throws.
            global::AdhocVisualItemWnd* itemWnd = global::Module1.FindStackPanelItemWnd(wnd, itemModel);
            h = new IntPtr(*(int*)((int)itemWnd + 84));
            System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)h;
            return (IAdhocVisualItemView)gcHandle.Target;
        }
    }
}
