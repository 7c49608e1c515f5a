using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using static Module1;

public unsafe class ComTests
{
  [Fact]
  public void SharedStringsCountTheirReferences()
  {
    _bstr_t first, copy;
    _bstr_t.Construct(&first, "shared");
    _bstr_t.CopyConstruct(&copy, &first);
    // The shared block read as ints: wide string at 0, narrow string at 1, reference count at 2; a
    // copy shares the block and raises the count to 2.
    int* data = (int*) *(int*) &first;
    Assert.True(*(int*) &copy == (int) data && data[2] == 2);
    _bstr_t.Destruct(&copy);
    _bstr_t.Destruct(&copy);
    Assert.True(*(int*) &copy == 0 && data[2] == 1);
    char* wide = (char*) data[0];
    // With a narrow string and a count of 2, the first release returns 1 and the second frees both
    // strings, which the equal-size allocations then get back.
    data[1] = (int) @new(777U);
    void* narrow = (void*) data[1];
    data[2] = 2;
    Assert.Equal(1U, ReleaseBstrData((_bstr_t.Data_t*) data));
    Assert.Equal(0U, ReleaseBstrData((_bstr_t.Data_t*) data));
    Assert.True(narrow == @new(777U) && wide == SysAllocString("shared"));
    _bstr_t.Construct(&first, "once");
    _bstr_t.CopyConstruct(&copy, &first);
    data = (int*) *(int*) &first;
    ReleaseBstr(&first);
    ReleaseBstr(&first);
    Assert.True(*(int*) &first == 0 && data[2] == 1);
    // The builder is read through its first field, here the copy's pointer; two releases must drop
    // one reference and zero it.
    ReleaseFlashVarsBuilder((AdhocFlashVarsBuilder*) &copy);
    ReleaseFlashVarsBuilder((AdhocFlashVarsBuilder*) &copy);
    Assert.Equal(0, *(int*) &copy);
  }

  [Fact]
  public void VariantsCopyClearAndFail()
  {
    // Each 16-byte variant is two longs: the type in the low 16 bits of the first, the value in
    // the second; type 8 is a BSTR.
    long* variants = (long*) calloc(4U, 16U);
    variants[0] = 8;
    variants[1] = (int) SysAllocString("text");
    ATL.CComVariant.CopyConstruct((ATL.CComVariant*) (variants + 2), (ATL.CComVariant*) variants);
    Assert.Equal(8, (short) variants[2]);
    Assert.NotEqual(variants[1], variants[3]);
    Assert.Equal("text", new string((char*) variants[3]));
    ClearVariant((ATL.CComVariant*) (variants + 2));
    Assert.Equal(0, (short) variants[2]);
    // VariantCopy rejects type 9 with DISP_E_BADVARTYPE; the copy constructor must throw that code
    // and leave the target as type 10 holding it.
    variants[0] = 9;
    COMException error = Assert.Throws<COMException>(() => ATL.CComVariant.CopyConstruct((ATL.CComVariant*) (variants + 4), (ATL.CComVariant*) variants));
    Assert.Equal(unchecked((int) 0x80020008), error.ErrorCode);
    Assert.True((short) variants[4] == 10 && (int) variants[5] == error.ErrorCode);
    string name = new string('b', 301);
    // 301 characters make a 608-byte block (4 + 602 + 2), so a same-address reallocation shows
    // FreeBstr freed exactly it.
    int* holder = (int*) @new(12U);
    *holder = (int) SysAllocString(name);
    int freed = *holder;
    FreeBstr((ATL.CComBSTR*) holder);
    Assert.Equal(freed, (int) SysAllocString(name));
    FreeStringDispid((ATL.CComTypeInfoHolder.stringdispid*) &freed);
    Assert.Equal(freed, (int) SysAllocString(name));
  }

  [Fact]
  public void EventSinksAdviseOnceAndUnadvise()
  {
    Guid libid = Guid.NewGuid(), events = Guid.NewGuid();
    IUnknown* source = NewEventSource(libid, events, 2, 5);
    byte* sink = (byte*) calloc(1U, 44U);
    *(int*) (sink + 40) = unchecked((int) 0xFEFEFEFE);
    Assert.Equal(0, DispEventAdvise((ATL._IDispEvent*) sink, source));
    Assert.True(*(Guid*) (sink + 20) == events && *(Guid*) (sink + 4) == libid && *(ushort*) (sink + 36) == 2 && *(ushort*) (sink + 38) == 5);
    uint cookie = *(uint*) (sink + 40);
    Assert.NotEqual(0xFEFEFEFEU, cookie);
    Assert.Throws<COMException>(() => DispEventAdvise((ATL._IDispEvent*) sink, source));
    Assert.Equal(0, DispEventUnadvise((ATL._IDispEvent*) sink, source));
    Assert.Equal(0xFEFEFEFEU, *(uint*) (sink + 40));
    // Unadvise removed the connection, so the stale cookie gives CONNECT_E_NOCONNECTION.
    Assert.Equal(unchecked((int) 0x80040200), AtlUnadvise(source, null, cookie));
  }

  [Fact]
  public void AutoPointersHandOverAndDeleteOnce()
  {
    int* pointers = (int*) calloc(2U, 4U);
    void* owned = @new(555U);
    pointers[0] = (int) owned;
    // Copying hands ownership over and nulls the source; the second destruct finds null and must
    // not delete again.
    ATL.AutoPointer.CopyConstruct((ATL.AutoPointer*) (pointers + 1), (ATL.AutoPointer*) pointers);
    Assert.True(pointers[0] == 0 && pointers[1] == (int) owned);
    ATL.AutoPointer.Destruct((ATL.AutoPointer*) (pointers + 1));
    ATL.AutoPointer.Destruct((ATL.AutoPointer*) (pointers + 1));
    Assert.True(pointers[1] == 0 && owned == @new(555U));
  }

  [Fact]
  public void UnlockLeavesAHeldSectionOnce()
  {
    int* guard = (int*) calloc(2U, 4U);
    guard[0] = (int) guard;
    EnterCriticalSection(guard[0]);
    guard[1] = 1;
    Unlock((ATL.CritSecLock*) guard);
    Unlock((ATL.CritSecLock*) guard);
    Assert.Equal(0, guard[1]);
    // Its enter and leave must finish within five seconds, which a section still held by this
    // thread would prevent.
    Thread other = new Thread(() =>
    {
      EnterCriticalSection(guard[0]);
      LeaveCriticalSection(guard[0]);
    });
    other.Start();
    Assert.True(other.Join(5000));
  }

  [Fact]
  public void ResourcesDirectoriesDeleteOnlyWhatTheyOwn()
  {
    AdhocResourcesDirectory* owned = ConstructResourcesDirectory(Native.New<AdhocResourcesDirectory>()), kept = ConstructResourcesDirectory(Native.New<AdhocResourcesDirectory>());
    string ownedPath = GetTemporaryDirectoryPath(*(TemporaryDirectory**) ((byte*) owned + 4)), keptPath = GetTemporaryDirectoryPath(*(TemporaryDirectory**) ((byte*) kept + 4));
    File.WriteAllText(Path.Combine(ownedPath, "resource"), "x");
    *(byte*) kept = 0;
    ReleaseResourcesDirectory(owned);
    ReleaseResourcesDirectory(kept);
    Assert.False(Directory.Exists(ownedPath));
    Assert.True(Directory.Exists(keptPath));
    Directory.Delete(keptPath);
  }

  [Fact]
  public void NativeHelpersDestroyTheChildrenAndFreeHandles()
  {
    AdhocVisualizerWnd* flash = CreateVisualizerWnd(new FlashMapVisualizer(), null, null);
    AdhocHtmlTextVisualizerWnd* html = ConstructHtmlTextVisualizerWnd(Native.New<AdhocHtmlTextVisualizerWnd>(), new AdhocVisualizer(), null, null);
    AdhocFrameWnd* frame = (AdhocFrameWnd*) CreateItemWnd(new P5AdhocFrame(null), null, null);
    // Both visualizer windows hold a child at offset 104; destroying the child must leave the
    // parent registered.
    int flashChild = Native.Hwnd((byte*) flash + 104), htmlChild = Native.Hwnd((byte*) html + 104);
    DestroyFlashWnd((AdhocFlashWnd*) ((byte*) flash + 104));
    DestroyHtmlWnd((AdhocHtmlWnd*) ((byte*) html + 104));
    DestroySimpleButton((AdhocSimpleButton*) ((byte*) frame + 116));
    Assert.True(IsWindow(flashChild) == 0 && IsWindow(htmlChild) == 0);
    Assert.True(IsWindow(Native.Hwnd(flash)) == 1 && IsWindow(Native.Hwnd(html)) == 1);
    Assert.Equal(0, *(int*) ((byte*) frame + 116 + 28));

    int* slot = (int*) @new(4U);
    // Each free function must clear the one slot that SetHandle refills with a handle to the test
    // object.
    foreach (Action<IntPtr> free in new Action<IntPtr>[] { p => FreeHandle((GCRootItemView*) p), p => FreeRoot((GCRootString*) p), p => FreeAppObjectRoot((GCRootAppObject*) p) })
    {
      SetHandle(slot, this);
      free((IntPtr) slot);
      Assert.Equal(0, *slot);
    }
    Assert.Equal(1U, AddRef(null));
    Assert.Equal(1U, Release(null));
  }
}
