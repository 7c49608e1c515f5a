// Stand-in for the Win32 window manager and MFC's message routing: a table of windows keyed by
// small integer HWNDs, message queues per thread, the message loop of the host application,
// message maps and their dispatch, and the two system controls that keep a selection.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HWND__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CDC
{
}

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct tagCREATESTRUCTW
{
}

internal struct tagRECT
{
  public int left, top, right, bottom;
}

internal struct CRect
{
  public int left, top, right, bottom;
}

internal struct CPoint
{
  public int x, y;
}

/// <summary>
/// How a handler takes the message: WM_COMMAND, WM_MOUSEMOVE, no arguments, WM_ERASEBKGND,
/// WM_CREATE, WM_SIZE.
/// </summary>
internal enum AfxSig
{
  End,
  Command,
  MouseMove,
  Void,
  EraseBackground,
  Create,
  Size,
}

internal unsafe struct AFX_MSGMAP_ENTRY
{
  public uint nMessage;
  public uint nID;
  public AfxSig nSig;
  public void* pfn;

  /// <summary>
  /// A command id of 0 takes every id of the message.
  /// </summary>
  public AFX_MSGMAP_ENTRY(uint message, uint id, AfxSig signature, void* handler)
  {
    nMessage = message;
    nID = id;
    nSig = signature;
    pfn = handler;
  }
}

internal unsafe struct AFX_MSGMAP
{
  public AFX_MSGMAP* pBaseMap;
  public AFX_MSGMAP_ENTRY* lpEntries;
}

internal partial class Module1
{
  private sealed unsafe class WindowRecord
  {
    public CWnd* Window;
    public int Parent;
    public Thread Thread;
    public tagRECT Rect;
    public bool Visible;
    public uint Id;
    public AFX_MSGMAP* Map;
    public delegate*<CWnd*, void> Destroy;
    public string ClassName;
    public int Selection = -1;
    public int Invalidations;
  }

  private static readonly SortedDictionary<int, WindowRecord> windowTable = new SortedDictionary<int, WindowRecord>();
  private static readonly Dictionary<Thread, Queue<Action>> messageQueues = new Dictionary<Thread, Queue<Action>>();
  private static int lastWindow;

  /// <summary>
  /// The map is built once; its entries end with an AfxSig.End entry.
  /// </summary>
  internal static unsafe AFX_MSGMAP* NewMessageMap(AFX_MSGMAP* baseMap, params AFX_MSGMAP_ENTRY[] entries)
  {
    AFX_MSGMAP* map = (AFX_MSGMAP*) calloc(1U, (uint) sizeof(AFX_MSGMAP));
    map->pBaseMap = baseMap;
    map->lpEntries = (AFX_MSGMAP_ENTRY*) calloc((uint) entries.Length + 1U, (uint) sizeof(AFX_MSGMAP_ENTRY));
    for (int k = 0; k < entries.Length; k++)
      map->lpEntries[k] = entries[k];
    return map;
  }

  /// <summary>
  /// Creates a visible window owned by the calling thread, writes its HWND at offset 32 and sends
  /// it WM_CREATE. The destroy function runs once the window and its children are gone.
  /// </summary>
  internal static unsafe void CreateWindowObject(CWnd* window, CWnd* parent, AFX_MSGMAP* map, delegate*<CWnd*, void> destroy, uint id = 0U, string className = null)
  {
    WindowRecord record = new WindowRecord { Window = window, Parent = parent == null ? 0 : *(int*) ((byte*) parent + 32), Thread = Thread.CurrentThread, Visible = true, Id = id, Map = map, Destroy = destroy, ClassName = className };
    int hwnd;
    lock (windowTable)
    {
      hwnd = ++lastWindow;
      windowTable[hwnd] = record;
    }
    *(int*) ((byte*) window + 32) = hwnd;
    tagCREATESTRUCTW* create = (tagCREATESTRUCTW*) calloc(1U, (uint) sizeof(tagCREATESTRUCTW));
    SendMessageW((HWND__*) hwnd, 1U, 0U, (int) create);
    free(create);
  }

  /// <summary>
  /// Children go first; each window's HWND slot is zeroed before its destroy function runs.
  /// </summary>
  internal static unsafe void DestroyWindowObject(CWnd* window)
  {
    int hwnd = *(int*) ((byte*) window + 32);
    WindowRecord record = FindWindow(hwnd);
    if (record == null)
      return;
    for (CWnd* child = GetChildWindow(window, 0); child != null; child = GetChildWindow(window, 0))
      DestroyWindowObject(child);
    lock (windowTable)
      windowTable.Remove(hwnd);
    *(int*) ((byte*) window + 32) = 0;
    if (record.Destroy != null)
      record.Destroy(window);
  }

  /// <summary>
  /// The child windows in the order they were created; null past the last.
  /// </summary>
  internal static unsafe CWnd* GetChildWindow(CWnd* parent, int index)
  {
    int hwnd = *(int*) ((byte*) parent + 32);
    lock (windowTable)
    {
      foreach (WindowRecord record in windowTable.Values)
      {
        if (hwnd != 0 && record.Parent == hwnd && index-- == 0)
          return record.Window;
      }
    }
    return null;
  }

  private static WindowRecord FindWindow(int hwnd)
  {
    lock (windowTable)
      return windowTable.TryGetValue(hwnd, out WindowRecord record) ? record : null;
  }

  private static unsafe WindowRecord FindWindow(CWnd* window) => FindWindow(*(int*) ((byte*) window + 32));

  internal static int IsWindow(int hwnd) => FindWindow(hwnd) != null ? 1 : 0;

  /// <summary>
  /// A window is visible when it and every parent are shown.
  /// </summary>
  internal static unsafe int IsWindowVisible(CWnd* window)
  {
    WindowRecord record = FindWindow(window);
    while (record != null && record.Visible)
    {
      if (record.Parent == 0)
        return 1;
      record = FindWindow(record.Parent);
    }
    return 0;
  }

  internal static unsafe int ShowWindow(CWnd* window, int command)
  {
    WindowRecord record = FindWindow(window);
    if (record == null)
      return 0;
    bool wasVisible = record.Visible;
    record.Visible = command != 0;
    return wasVisible ? 1 : 0;
  }

  /// <summary>
  /// SWP_NOSIZE (1) keeps the size and SWP_NOMOVE (2) the position; a new size sends WM_SIZE.
  /// </summary>
  internal static unsafe int SetWindowPos(CWnd* window, int insertAfter, int x, int y, int cx, int cy, uint flags)
  {
    WindowRecord record = FindWindow(window);
    if (record == null)
      return 0;
    tagRECT rect = record.Rect;
    if ((flags & 2U) == 0U)
    {
      record.Rect.left = x;
      record.Rect.top = y;
    }
    if ((flags & 1U) == 0U)
    {
      cx = Math.Max(cx, 0);
      cy = Math.Max(cy, 0);
    }
    else
    {
      cx = rect.right - rect.left;
      cy = rect.bottom - rect.top;
    }
    record.Rect.right = record.Rect.left + cx;
    record.Rect.bottom = record.Rect.top + cy;
    if (cx != rect.right - rect.left || cy != rect.bottom - rect.top)
      SendMessageW((HWND__*) *(int*) ((byte*) window + 32), 5U, 0U, cy << 16 | cx & 0xFFFF);
    return 1;
  }

  internal static unsafe int GetClientRect(HWND__* hwnd, tagRECT* rect)
  {
    WindowRecord record = FindWindow((int) hwnd);
    if (record == null)
      return 0;
    *rect = new tagRECT { right = record.Rect.right - record.Rect.left, bottom = record.Rect.bottom - record.Rect.top };
    return 1;
  }

  /// <summary>
  /// The table keeps every rectangle relative to the parent window, and this gives it as kept.
  /// </summary>
  internal static unsafe int GetWindowRect(CWnd* window, tagRECT* rect)
  {
    WindowRecord record = FindWindow(window);
    if (record == null)
      return 0;
    *rect = record.Rect;
    return 1;
  }

  internal static unsafe int GetDlgCtrlID(CWnd* window) => (int) (FindWindow(window)?.Id ?? 0U);

  internal static unsafe void InvalidateWnd(CWnd* window)
  {
    WindowRecord record = FindWindow(window);
    if (record != null)
      Interlocked.Increment(ref record.Invalidations);
  }

  internal static unsafe int GetInvalidationCount(CWnd* window) => FindWindow(window)?.Invalidations ?? 0;

  /// <summary>
  /// Runs at once on the window's own thread; from another thread it waits until that thread's
  /// message loop has run it.
  /// </summary>
  internal static unsafe int SendMessageW(HWND__* hwnd, uint message, uint wParam, int lParam)
  {
    WindowRecord record = FindWindow((int) hwnd);
    if (record == null)
      return 0;
    if (record.Thread == Thread.CurrentThread)
      return Dispatch(record, message, wParam, lParam);
    int result = 0;
    using (ManualResetEventSlim done = new ManualResetEventSlim())
    {
      PostToThread(record.Thread, () =>
      {
        try
        {
          result = Dispatch(record, message, wParam, lParam);
        }
        finally
        {
          done.Set();
        }
      });
      done.Wait();
    }
    return result;
  }

  internal static unsafe int PostMessageW(HWND__* hwnd, uint message, uint wParam, int lParam)
  {
    WindowRecord record = FindWindow((int) hwnd);
    if (record == null)
      return 0;
    PostToThread(record.Thread, () => Dispatch(record, message, wParam, lParam));
    return 1;
  }

  private static Queue<Action> MessageQueue(Thread thread)
  {
    lock (messageQueues)
    {
      if (!messageQueues.TryGetValue(thread, out Queue<Action> queue))
        messageQueues[thread] = queue = new Queue<Action>();
      return queue;
    }
  }

  private static void PostToThread(Thread thread, Action message)
  {
    Queue<Action> queue = MessageQueue(thread);
    lock (queue)
    {
      queue.Enqueue(message);
      Monitor.PulseAll(queue);
    }
  }

  /// <summary>
  /// The host application's message loop: runs the calling thread's pending messages and returns
  /// when none is left, or, given a condition, waits for messages until the condition holds.
  /// </summary>
  internal static void RunMessageLoop(Func<bool> until = null)
  {
    Queue<Action> queue = MessageQueue(Thread.CurrentThread);
    while (true)
    {
      Action message = null;
      lock (queue)
      {
        if (queue.Count > 0)
          message = queue.Dequeue();
        else if (until == null || until())
          return;
        else
          Monitor.Wait(queue, 20);
      }
      message?.Invoke();
    }
  }

  /// <summary>
  /// Walks the window's map and its bases for the message; no entry gives 0, but for the
  /// selection messages of the combo box and tab control classes.
  /// </summary>
  private static unsafe int Dispatch(WindowRecord record, uint message, uint wParam, int lParam)
  {
    CWnd* w = record.Window;
    for (AFX_MSGMAP* map = record.Map; map != null; map = map->pBaseMap)
    {
      for (AFX_MSGMAP_ENTRY* entry = map->lpEntries; entry->nSig != AfxSig.End; entry++)
      {
        if (entry->nMessage != message || entry->nID != 0U && entry->nID != (wParam & 0xFFFFU))
          continue;
        switch (entry->nSig)
        {
          case AfxSig.Command:
            return ((delegate*<CWnd*, uint, int, int>) entry->pfn)(w, wParam, lParam);
          case AfxSig.MouseMove:
            ((delegate*<CWnd*, uint, CPoint, void>) entry->pfn)(w, wParam, new CPoint { x = (short) lParam, y = (short) (lParam >> 16) });
            return 0;
          case AfxSig.Void:
            ((delegate*<CWnd*, void>) entry->pfn)(w);
            return 0;
          case AfxSig.EraseBackground:
            return ((delegate*<CWnd*, CDC*, int>) entry->pfn)(w, (CDC*) wParam);
          case AfxSig.Create:
            return ((delegate*<CWnd*, tagCREATESTRUCTW*, int>) entry->pfn)(w, (tagCREATESTRUCTW*) lParam);
          default:
            ((delegate*<CWnd*, uint, int, int, void>) entry->pfn)(w, wParam, lParam & 0xFFFF, lParam >> 16 & 0xFFFF);
            return 0;
        }
      }
    }
    bool combo = record.ClassName == "ComboBox", tabs = record.ClassName == "SysTabControl32";
    if (combo && message == 0x147U || tabs && message == 0x130BU)
      return record.Selection;
    if (combo && message == 0x14EU || tabs && message == 0x130CU)
    {
      int previous = record.Selection;
      record.Selection = (int) wParam;
      return combo ? record.Selection : previous;
    }
    return 0;
  }
}
