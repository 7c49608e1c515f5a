/*
 * Runs work on one GUI thread by sending window messages to a native window created along with the
 * singleton. Initialize creates that singleton once, on the calling thread, and registers it with
 * AdhocGuiThread. Managed work items are wrapped in a native holder and either sent synchronously
 * or posted asynchronously, while native GuiThreadWorker pointers go into the message directly.
 */
namespace Dorlalix.P5.Adhoc.Ui
{
  public class P5AdhocGuiThread : IAdhocGuiThread
  {
    public static P5AdhocGuiThread INST;
    private unsafe GuiThreadWnd* wnd;

    /// <summary>
    /// The window is made on the calling thread, the GUI thread, which then runs every work item.
    /// </summary>
    public unsafe P5AdhocGuiThread() => wnd = Module1.ConstructGuiThreadWnd((GuiThreadWnd*) Module1.@new((uint) sizeof(GuiThreadWnd)));

    public static void Initialize()
    {
      // Returns early when a GUI thread is already registered, so repeated calls keep the first
      // instance and its window.
      if (!object.ReferenceEquals(null, AdhocGuiThread.GetInstance()))
        return;
      P5AdhocGuiThread.INST = new P5AdhocGuiThread();
      AdhocGuiThread.Initialize(P5AdhocGuiThread.INST);
    }

    public virtual unsafe void SyncExecute(GuiThreadWorkItem workItem)
    {
      // An 8-byte native holder carries the managed work item across the message. If the
      // allocation returns null, a null lParam is still sent.
      GuiThreadWorkItemHolder* workItemHolderPtr = (GuiThreadWorkItemHolder*) Module1.@new(8U);
      bool constructed = false;
      GuiThreadWorkItemHolder* lParam;
      try
      {
        if (workItemHolderPtr != null)
        {
          lParam = Module1.ConstructWorkItemHolder(workItemHolderPtr, workItem);
          constructed = true;
        }
        else
        {
          lParam = null;
          constructed = true;
        }
      }
      finally
      {
        // The holder is deleted only if ConstructWorkItemHolder threw before constructed was set.
        if (!constructed)
          Module1.delete(workItemHolderPtr);
      }
      // SendMessageW blocks until the window's thread has handled the message, so the work item
      // has run by the time this returns. The window handle is read from byte 32 of the native
      // window.
      Module1.SendMessageW((HWND__*) *(int*) ((byte*) wnd + 32), 273U, 1U, (int) lParam);
    }

    public unsafe void SyncExecute(GuiThreadWorker* workItem)
    {
      Module1.SendMessageW((HWND__*) *(int*) ((byte*) wnd + 32), 273U, 1U, (int) workItem);
    }

    public virtual unsafe void AsyncExecute(GuiThreadWorkItem workItem)
    {
      GuiThreadWorkItemHolder* workItemHolderPtr = (GuiThreadWorkItemHolder*) Module1.@new(8U);
      bool constructed = false;
      GuiThreadWorkItemHolder* lParam;
      try
      {
        if (workItemHolderPtr != null)
        {
          lParam = Module1.ConstructWorkItemHolder(workItemHolderPtr, workItem);
          constructed = true;
        }
        else
        {
          lParam = null;
          constructed = true;
        }
      }
      finally
      {
        if (!constructed)
          Module1.delete(workItemHolderPtr);
      }
      // PostMessageW returns at once and the holder is not freed here, so the holder outlives this
      // call until the message is handled.
      Module1.PostMessageW((HWND__*) *(int*) ((byte*) wnd + 32), 273U, 1U, (int) lParam);
    }

    public unsafe void AsyncExecute(GuiThreadWorker* workItem)
    {
      Module1.PostMessageW((HWND__*) *(int*) ((byte*) wnd + 32), 273U, 1U, (int) workItem);
    }
  }
}
