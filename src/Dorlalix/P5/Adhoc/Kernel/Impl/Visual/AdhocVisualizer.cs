namespace Dorlalix.P5.Adhoc.Kernel.Impl.Visual
{
  /// <summary>
  /// Base of the visualizers a frame shows; each kind has a window factory of its own.
  /// </summary>
  public class AdhocVisualizer
  {
  }

  public class AdhocComboBoxVisualizer : AdhocVisualizer
  {
    private int selectedIndex;

    public int GetSelectedIndex() => selectedIndex;

    public void SetSelectedIndex(int index) => selectedIndex = index;
  }

  public class SimpleTabsVisualizer : AdhocVisualizer
  {
    private int selectedIndex;

    public int GetSelectedIndex() => selectedIndex;

    public void SetSelectedIndex(int index) => selectedIndex = index;
  }

  public class P5ExpressReportVisualizer : AdhocVisualizer
  {
  }

  public class FlashMapVisualizer : AdhocVisualizer
  {
  }

  public class P5ProceduralReportVisualizer : AdhocVisualizer
  {
  }

  public class AdhocTableVisualizer : AdhocVisualizer
  {
  }

  public class AdhocColor
  {
    private readonly byte r, g, b;

    public AdhocColor(byte r, byte g, byte b)
    {
      this.r = r;
      this.g = g;
      this.b = b;
    }

    public byte GetR() => r;

    public byte GetG() => g;

    public byte GetB() => b;
  }

  /// <summary>
  /// The chart kinds are known by their values 0 to 19 only.
  /// </summary>
  public enum AdhocChartType
  {
  }
}
