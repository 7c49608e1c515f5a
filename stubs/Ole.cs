// Stand-in for OLE automation and ATL: GUIDs, BSTRs in the low heap (length prefix, UTF-16,
// terminator), VariantCopy/VariantClear, and COM event sources with their connection points
// (QueryAndGetEventIIDs, AtlAdvise, AtlUnadvise).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IUnknown
{
}

/// <summary>
/// The type at 0, the value at 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagVARIANT
{
}

namespace ATL
{
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct CComBSTR
  {
  }

  internal struct CComTypeInfoHolder
  {
    /// <summary>
    /// A name as a BSTR at 0 and its DISPID at 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct stringdispid
    {
    }
  }

  /// <summary>
  /// The critical section at 0, the locked flag at 4.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 8)]
  internal struct CritSecLock
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct DispatchImpl
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct ComObjectGlobal
  {
  }

  /// <summary>
  /// Libid 4, event iid 20, major 36, minor 38, cookie 40.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 44)]
  internal struct _IDispEvent
  {
  }
}

internal partial class Module1
{
  private static readonly Dictionary<uint, IntPtr> connections = new Dictionary<uint, IntPtr>();
  private static uint lastCookie;

  internal static unsafe char* SysAllocString(string text)
  {
    byte* block = (byte*) calloc(1U, (uint) (4 + 2 * text.Length + 2));
    *(int*) block = 2 * text.Length;
    char* characters = (char*) (block + 4);
    for (int k = 0; k < text.Length; k++)
      characters[k] = text[k];
    return characters;
  }

  internal static unsafe void SysFreeString(uint bstr)
  {
    if (bstr != 0U)
      free((byte*) bstr - 4);
  }

  internal static void SysFreeString(int bstr) => SysFreeString((uint) bstr);

  /// <summary>
  /// Copies a variant of a plain type and duplicates a BSTR; any other type gives
  /// DISP_E_BADVARTYPE and leaves the destination empty.
  /// </summary>
  internal static unsafe int VariantCopy(tagVARIANT* destination, tagVARIANT* source)
  {
    ushort type = *(ushort*) source;
    if (type > 23 || type == 9 || type == 12 || type == 13 || type == 15)
      return -2147352568;
    VariantClear(destination);
    *destination = *source;
    if (type == 8 && *(int*) ((byte*) source + 8) != 0)
      *(int*) ((byte*) destination + 8) = (int) SysAllocString(new string((char*) *(int*) ((byte*) source + 8)));
    return 0;
  }

  internal static unsafe int VariantClear(tagVARIANT* variant)
  {
    if (*(ushort*) variant == 8)
      SysFreeString(*(int*) ((byte*) variant + 8));
    *(ushort*) variant = 0;
    *(int*) ((byte*) variant + 8) = 0;
    return 0;
  }

  /// <summary>
  /// An event source: its type library, event interface and version, as the caller names them.
  /// </summary>
  internal static unsafe IUnknown* NewEventSource(Guid libid, Guid eventIid, ushort major, ushort minor)
  {
    byte* source = (byte*) calloc(1U, 36U);
    *(Guid*) source = libid;
    *(Guid*) (source + 16) = eventIid;
    *(ushort*) (source + 32) = major;
    *(ushort*) (source + 34) = minor;
    return (IUnknown*) source;
  }

  internal static unsafe int QueryAndGetEventIIDs(IUnknown* source, _GUID* libid, _GUID* eventIid, ushort* major, ushort* minor)
  {
    if (source == null)
      return -2147467261;
    *(Guid*) libid = *(Guid*) source;
    *(Guid*) eventIid = *(Guid*) ((byte*) source + 16);
    *major = *(ushort*) ((byte*) source + 32);
    *minor = *(ushort*) ((byte*) source + 34);
    return 0;
  }

  internal static unsafe int AtlAdvise(IUnknown* source, IUnknown* sink, _GUID* eventIid, uint* cookie)
  {
    if (source == null)
      return -2147467261;
    lock (connections)
    {
      *cookie = ++lastCookie;
      connections[*cookie] = (IntPtr) source;
    }
    return 0;
  }

  /// <summary>
  /// CONNECT_E_NOCONNECTION for a cookie the source does not hold.
  /// </summary>
  internal static unsafe int AtlUnadvise(IUnknown* source, _GUID* eventIid, uint cookie)
  {
    lock (connections)
    {
      if (!connections.TryGetValue(cookie, out IntPtr holder) || holder != (IntPtr) source)
        return -2147220992;
      connections.Remove(cookie);
    }
    return 0;
  }
}
