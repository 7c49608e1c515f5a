using Dorlalix.P5.Adhoc.Ui.Mvc;
using System.Collections.Generic;
using Xunit;
using static Module1;

// Mono runs the library's module initializer while it compiles the library's first method; test
// classes started together on several threads could run library code before that start ends.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal sealed class RecordingController : AdhocController
{
  public readonly List<IAdhocFrameView> Refreshed = new List<IAdhocFrameView>();

  public override void OnFrameRefresh(IAdhocFrameView frame) => Refreshed.Add(frame);
}

internal static unsafe class Native
{
  public static T* New<T>() where T : unmanaged => (T*) @new((uint) sizeof(T));

  public static int Hwnd(void* window) => *(int*) ((byte*) window + 32);

  public static int Send(void* window, uint message, uint wParam = 0U, int lParam = 0) => SendMessageW((HWND__*) Hwnd(window), message, wParam, lParam);

  public static tagRECT Rect(void* window)
  {
    tagRECT rect;
    GetWindowRect((CWnd*) window, &rect);
    return rect;
  }

  public static bool Visible(void* window) => IsWindowVisible((CWnd*) window) != 0;
}
