using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t
{
  /// <summary>
  /// The shared block: wide string at 0, narrow string at 4, reference count at 8.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct Data_t
  {
  }

  /// <summary>
  /// A new shared block holds a copy of the text and a reference count of 1.
  /// </summary>
  public static unsafe void Construct(_bstr_t* i, string text)
  {
    int* data = (int*) Module1.@new(12U);
    data[0] = (int) Module1.SysAllocString(text);
    data[2] = 1;
    *(int*) i = (int) data;
  }

  /// <summary>
  /// Copying shares the underlying string data and bumps its reference count at offset 8 instead of
  /// duplicating it.
  /// </summary>
  public static unsafe void CopyConstruct(_bstr_t* i, _bstr_t* p)
  {
    int data = *(int*) p;
    *(int*) i = data;
    if (data != 0)
      Module1.InterlockedIncrement((int*) (data + 8));
  }

  /// <summary>
  /// The reference is released through ReleaseBstrData and the slot is zeroed, so destroying twice
  /// does no harm.
  /// </summary>
  public static unsafe void Destruct(_bstr_t* i)
  {
    uint data = (uint) *(int*) i;
    if (data != 0U)
    {
      Module1.ReleaseBstrData((_bstr_t.Data_t*) data);
      *(int*) i = 0;
    }
  }
}

namespace ATL
{
  [StructLayout(LayoutKind.Sequential, Size = 16)]
  internal struct CComVariant
  {
    /// <summary>
    /// The type is set to VT_EMPTY first so that VariantCopy does not clear uninitialised memory.
    /// On failure the variant becomes VT_ERROR holding the HRESULT, and ThrowOleExceptionFromHR is
    /// then called with that HRESULT.
    /// </summary>
    public static unsafe void CopyConstruct(CComVariant* i, CComVariant* p)
    {
      *(short*) i = (short) 0;
      int int32 = Module1.VariantCopy((tagVARIANT*) i, (tagVARIANT*) p);
      if (int32 >= 0)
        return;
      *(short*) i = (short) 10;
      *(int*) ((byte*) i + 8) = int32;
      Module1.ThrowOleExceptionFromHR(int32);
    }

    public static unsafe void Destruct(CComVariant* i)
    {
      Module1.VariantClear((tagVARIANT*) i);
    }
  }
}
