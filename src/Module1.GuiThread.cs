using Dorlalix.P5.Adhoc.Ui;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The GUI thread's window and the workers it runs: a worker's table holds execute, then destroy.
/// </summary>
internal partial class Module1
{
  private static unsafe AFX_MSGMAP* guiThreadMessageMap;
  private static unsafe void** workItemHolderTable;

  /// <summary>
  /// Made on the calling thread, which becomes the thread its messages run on.
  /// </summary>
  internal static unsafe GuiThreadWnd* ConstructGuiThreadWnd(GuiThreadWnd* window)
  {
    if (guiThreadMessageMap == null)
      guiThreadMessageMap = NewMessageMap(null, new AFX_MSGMAP_ENTRY(0x111U, 1U, AfxSig.Command, (delegate*<GuiThreadWnd*, uint, int, int>) &GuiThreadWndOnCommand));
    CreateWindowObject((CWnd*) window, null, guiThreadMessageMap, null);
    return window;
  }

  /// <summary>
  /// lParam is the worker: it is executed, then destroyed, even when it throws; 0 is accepted and
  /// does nothing.
  /// </summary>
  internal static unsafe int GuiThreadWndOnCommand(GuiThreadWnd* window, uint wParam, int lParam)
  {
    GuiThreadWorker* worker = (GuiThreadWorker*) lParam;
    if (worker != null)
    {
      try
      {
        ((delegate*<GuiThreadWorker*, void>) VirtualSlot(worker, 0))(worker);
      }
      finally
      {
        ((delegate*<GuiThreadWorker*, void>) VirtualSlot(worker, 1))(worker);
      }
    }
    return 1;
  }

  internal static unsafe GuiThreadWorkItemHolder* ConstructWorkItemHolder(GuiThreadWorkItemHolder* holder, GuiThreadWorkItem workItem)
  {
    if (workItemHolderTable == null)
      workItemHolderTable = NewFunctionTable((delegate*<GuiThreadWorkItemHolder*, void>) &ExecuteWorkItem, (delegate*<GuiThreadWorkItemHolder*, void>) &DestroyWorkItemHolder);
    *(int*) holder = (int) workItemHolderTable;
    SetHandle((byte*) holder + 4, workItem);
    return holder;
  }

  private static unsafe void ExecuteWorkItem(GuiThreadWorkItemHolder* holder) => ((GuiThreadWorkItem) GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) holder + 4))).Target)();

  private static unsafe void DestroyWorkItemHolder(GuiThreadWorkItemHolder* holder)
  {
    GCHandle.FromIntPtr(new IntPtr(*(int*) ((byte*) holder + 4))).Free();
    delete(holder);
  }
}
