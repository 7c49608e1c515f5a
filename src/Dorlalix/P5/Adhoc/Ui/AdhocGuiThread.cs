using System.Threading;

namespace Dorlalix.P5.Adhoc.Ui
{
  public delegate void GuiThreadWorkItem();

  /// <summary>
  /// Runs work items on the thread that owns the user interface.
  /// </summary>
  public interface IAdhocGuiThread
  {
    void SyncExecute(GuiThreadWorkItem workItem);

    void AsyncExecute(GuiThreadWorkItem workItem);
  }

  /// <summary>
  /// The process-wide GUI thread; the first instance handed to Initialize is kept.
  /// </summary>
  public static class AdhocGuiThread
  {
    private static IAdhocGuiThread instance;

    public static IAdhocGuiThread GetInstance() => instance;

    public static void Initialize(IAdhocGuiThread guiThread) => Interlocked.CompareExchange(ref instance, guiThread, null);
  }
}
