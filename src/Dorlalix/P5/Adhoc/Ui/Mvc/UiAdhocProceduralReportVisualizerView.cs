/*
 * Adapts a native procedural-report visualizer window to the view interface by resolving its
 * managed AdhocVisualizer through a GCHandle stored in the window, and always requests XML data.
 */
using System;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;

using Dorlalix.P5.Adhoc.Kernel.Intf;


namespace Dorlalix.P5.Adhoc.Ui.Mvc {
    public class UiAdhocProceduralReportVisualizerView : IAdhocProceduralReportVisualizerView {
        unsafe private global::AdhocProceduralReportVisualizerWnd* wnd;

        unsafe public UiAdhocProceduralReportVisualizerView(global::AdhocProceduralReportVisualizerWnd* wnd) {
            this.wnd = wnd;
        }

        public virtual unsafe AdhocVisualizer GetModel() {
            // If the int at offset 92 is zero, the GCHandle conversion throws
            // InvalidOperationException.
            IntPtr h = new IntPtr(*(int*)((int)wnd + 92));
            System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)h;
            return (AdhocVisualizer)gcHandle.Target;
        }

        public virtual DataFormat GetDesiredFormat() {
            return DataFormat.DATA_FORMAT_XML;
        }
    }
}
