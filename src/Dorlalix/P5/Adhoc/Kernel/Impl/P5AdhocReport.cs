using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;

namespace Dorlalix.P5.Adhoc.Kernel.Impl
{
  /// <summary>
  /// The report model: its views, shown by the report window one view window each.
  /// </summary>
  public class P5AdhocReport
  {
    private readonly P5AdhocList<P5AdhocView> views = new P5AdhocList<P5AdhocView>();

    public P5AdhocList<P5AdhocView> GetViews() => views;
  }
}
