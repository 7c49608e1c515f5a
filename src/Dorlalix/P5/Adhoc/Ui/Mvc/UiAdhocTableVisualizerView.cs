/*
 * Adapts a native table visualizer window to IAdhocTableVisualizerView, returning the
 * AdhocVisualizer held by the GCHandle at offset 92 and requesting data in table format.
 */
using System;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;

using Dorlalix.P5.Adhoc.Kernel.Intf;


namespace Dorlalix.P5.Adhoc.Ui.Mvc {
    public class UiAdhocTableVisualizerView : IAdhocTableVisualizerView {
        unsafe private global::AdhocTableVisualizerWnd* wnd;

        unsafe public UiAdhocTableVisualizerView(global::AdhocTableVisualizerWnd* wnd) {
            this.wnd = wnd;
        }

        public virtual unsafe AdhocVisualizer GetModel() {
            IntPtr h = new IntPtr(*(int*)((int)wnd + 92));
            System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)h;
            return (AdhocVisualizer)gcHandle.Target;
        }

        /// <summary>
        /// Virtual, so a subclass can request a different format.
        /// </summary>
        public virtual DataFormat GetDesiredFormat() {
            return DataFormat.DATA_FORMAT_TABLE;
        }
    }
}
