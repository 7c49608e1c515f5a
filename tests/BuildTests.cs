/*
 * Runs module functions directly through the static import of Module1 and checks them against
 * fixed numbers: chart icon ids, which model types each factory accepts, GUID comparisons, colour
 * packing, bounded copying, HRESULT throwing, the growth of the factory registries, and calling a
 * method found by its metadata token. Zeroed blocks stand in for native holders, and the tests
 * read and write their fields by offset themselves.
 */
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using System;
using System.Runtime.InteropServices;
using Xunit;
using static Module1;

public unsafe class BuildTests
{
  /// <summary>
  /// Empty subclasses that show each factory accepts types derived from its model type, not only
  /// the exact type; the frame and panel ones pass the arguments their bases need.
  /// </summary>
  private class ComboSub : AdhocComboBoxVisualizer { }
  private class ExpressSub : P5ExpressReportVisualizer { }
  private class FlashSub : FlashMapVisualizer { }
  private class ProceduralSub : P5ProceduralReportVisualizer { }
  private class TabsSub : SimpleTabsVisualizer { }
  private class TableSub : AdhocTableVisualizer { }
  private class FrameSub : P5AdhocFrame { public FrameSub() : base(null) { } }
  private class PanelSub : P5AdhocStackPanel { public PanelSub() : base(StackPanelOrientation.Vertical) { } }

  [Fact]
  public void ChartTypesHaveTheirIconsAndAnUnknownOneNone()
  {
    // One id per chart type value 0 to 19, in enum order; value 20 lies past them and must give 0.
    uint[] ids = { 39157, 39159, 39160, 39161, 39163, 39164, 39165, 39166, 39167, 39168, 39169, 39170, 39173, 39174, 39175, 39176, 39178, 39187, 39190, 39191 };
    for (int k = 0; k < ids.Length; k++)
      Assert.Equal(ids[k], GetChartTypeIconId(null, (AdhocChartType) k));
    Assert.Equal(0U, GetChartTypeIconId(null, (AdhocChartType) 20));
  }

  [Fact]
  public void FactoriesAcceptTheirModelTypeAndSubclassesOnly()
  {
    Check<AdhocVisualizer>(m => ComboBoxFactoryContains(null, m), new AdhocComboBoxVisualizer(), new ComboSub());
    Check<AdhocVisualizer>(m => ExpressReportFactoryContains(null, m), new P5ExpressReportVisualizer(), new ExpressSub());
    Check<AdhocVisualizer>(m => FlashMapFactoryContains(null, m), new FlashMapVisualizer(), new FlashSub());
    Check<AdhocVisualizer>(m => CanCreate((AdhocProceduralReportVisualizerWndFactory*) null, m), new P5ProceduralReportVisualizer(), new ProceduralSub());
    Check<AdhocVisualizer>(m => CanCreate((AdhocTabControlVisualizerWndFactory*) null, m), new SimpleTabsVisualizer(), new TabsSub());
    // A table model is Check's default wrong type, so the table factory passes a flash map model
    // instead.
    Check<AdhocVisualizer>(m => CanCreate((AdhocTableVisualizerWndFactory*) null, m), new AdhocTableVisualizer(), new TableSub(), new FlashMapVisualizer());
    // With T as P5AdhocVisualItem a wrong type must be passed, since Check's default cast to T
    // would throw InvalidCastException.
    Check<P5AdhocVisualItem>(m => FrameFactoryContains(null, m), new P5AdhocFrame(null), new FrameSub(), new P5AdhocStackPanel(StackPanelOrientation.Vertical));
    Check<P5AdhocVisualItem>(m => CanCreate((AdhocStackPanelWndFactory*) null, m), new P5AdhocStackPanel(StackPanelOrientation.Horizontal), new PanelSub(), new P5AdhocFrame(null));
  }

  /// <summary>
  /// Each factory must reject null and a foreign type and accept its own type and a subclass; the
  /// default is cast through object so it compiles for any T.
  /// </summary>
  private static void Check<T>(Func<T, bool> contains, T own, T subclass, T other = null) where T : class
  {
    Assert.False(contains(null));
    Assert.True(contains(own));
    Assert.True(contains(subclass));
    Assert.False(contains(other ?? (T) (object) new AdhocTableVisualizer()));
  }

  [Fact]
  public void GuidComparisonsAgree()
  {
    // The last GUID is the well-known IID of IUnknown, which InlineIsEqualUnknown must match and a
    // random GUID must not.
    Guid a = Guid.NewGuid(), same = a, other = Guid.NewGuid(), unknown = new Guid("00000000-0000-0000-C000-000000000046");
    Assert.Equal(1, IsEqualGUID((_GUID*) &a, (_GUID*) &same));
    Assert.Equal(1, InlineIsEqualGUID((_GUID*) &a, (_GUID*) &same));
    Assert.Equal(0, IsEqualGUID((_GUID*) &a, (_GUID*) &other));
    Assert.Equal(0, InlineIsEqualGUID((_GUID*) &a, (_GUID*) &other));
    Assert.Equal(1, InlineIsEqualUnknown((_GUID*) &unknown));
    Assert.Equal(0, InlineIsEqualUnknown((_GUID*) &a));
  }

  [Fact]
  public void ColorRefAndTypeInfoCount()
  {
    // The first colour component lands in the low byte and the third in bits 16 to 23.
    Assert.Equal(0x00332211U, ToColorRef(new AdhocColor(0x11, 0x22, 0x33)));
    uint count = 0;
    Assert.Equal(0, GetTypeInfoCount(null, &count));
    Assert.Equal(1U, count);
    Assert.Equal(unchecked((int) 0x80004003), GetTypeInfoCount(null, null));
  }

  [Fact]
  public void CheckedMemcpyCopiesOrThrowsAndHresultsThrow()
  {
    long* buffer = (long*) @new(16U);
    buffer[0] = 0x1122334455667788;
    // Copies 8 bytes into an 8-byte destination; a destination size of 4 for the same 8 bytes must
    // throw instead.
    CheckedMemcpy(buffer + 1, 8U, buffer, 8U);
    Assert.Equal(buffer[0], buffer[1]);
    Assert.Throws<ArgumentException>(() => CheckedMemcpy(buffer + 1, 4U, buffer, 8U));
    Assert.Throws<OutOfMemoryException>(() => ThrowOleExceptionFromHR(unchecked((int) 0x8007000E)));
    Assert.Equal(unchecked((int) 0x80004005), Assert.Throws<COMException>(() => ThrowOleExceptionFromHR(unchecked((int) 0x80004005))).ErrorCode);
  }

  [Fact]
  public void RegistriesKeepEntriesInOrderAcrossGrowth()
  {
    // Each holder is four ints: the array, the count, the capacity, and a value the test sets in
    // slot 3 before adding.
    int* views = (int*) calloc(1U, 16U);
    // With slot 3 zero the capacity goes 1, then 5 for the next four adds, then 9 for the sixth.
    uint[] capacities = { 1, 5, 5, 5, 5, 9 };
    for (int k = 0; k < capacities.Length; k++)
    {
      AddViewFactory((AdhocViewFactoryHolder*) views, (IAdhocViewFactory*) (1000 + k));
      Assert.Equal(capacities[k], (uint) views[2]);
    }
    int* visualizers = (int*) calloc(1U, 16U);
    // With 300 in slot 3, 302 adds end at capacity 600, and every entry must keep its index across
    // the growth.
    visualizers[3] = 300;
    for (int k = 0; k < 302; k++)
      AddVisualizerWndFactory((AdhocVisualizerWndFactoryHolder*) visualizers, (IAdhocVisualizerWndFactory*) (2000 + k));
    Assert.Equal(600, visualizers[2]);
    for (int k = 0; k < 302; k++)
      Assert.Equal(2000 + k, ((int*) visualizers[0])[k]);
    for (int k = 0; k < capacities.Length; k++)
      Assert.Equal(1000 + k, ((int*) views[0])[k]);
    Assert.Equal(6, views[1]);
    int* lone = (int*) calloc(1U, 16U);
    // One add with 1301 in slot 3; equality with a fresh 1301 by 4 calloc shows the array had that
    // size and was freed.
    lone[3] = 1301;
    AddViewFactory((AdhocViewFactoryHolder*) lone, (IAdhocViewFactory*) 1);
    void* array = (void*) lone[0];
    FreeViewFactories((ATL.ViewFactoryArray*) lone);
    Assert.True(array == calloc(1301U, 4U));
  }

  [Fact]
  public void ResolveMethodRunsTheMethodOfTheToken()
  {
    // ResolveMethod must turn the token of GetMenuResourceId into a pointer callable with that
    // method's signature.
    int token = typeof(Module1).GetMethod("GetMenuResourceId", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).MetadataToken;
    delegate*<void*> pointer = ResolveMethod((delegate*<void*>) token);
    Assert.Equal(39104U, ((delegate*<AdhocReportUi*, uint>) pointer)(null));
  }
}
