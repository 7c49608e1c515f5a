using System;
using System.IO;

/// <summary>
/// The auto pointer's copy and delete, and the temporary folders behind a resources directory.
/// </summary>
internal partial class Module1
{
  /// <summary>
  /// The copy takes the pointer over and leaves the source empty.
  /// </summary>
  internal static unsafe void CopyAutoPointer(ATL.AutoPointer* destination, ATL.AutoPointer* source)
  {
    *(int*) destination = *(int*) source;
    *(int*) source = 0;
  }

  internal static unsafe void DeleteAutoPointer(ATL.AutoPointer* pointer)
  {
    if (*(int*) pointer != 0)
    {
      delete((void*) *(int*) pointer);
      *(int*) pointer = 0;
    }
  }

  /// <summary>
  /// A new, empty folder under the system's temporary folder; its path is kept as a BSTR.
  /// </summary>
  internal static unsafe TemporaryDirectory* ConstructTemporaryDirectory(TemporaryDirectory* directory)
  {
    string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(path);
    *(int*) directory = (int) SysAllocString(path);
    return directory;
  }

  internal static unsafe string GetTemporaryDirectoryPath(TemporaryDirectory* directory) => new string((char*) *(int*) directory);

  internal static unsafe void DestroyTemporaryDirectory(TemporaryDirectory* directory)
  {
    string path = GetTemporaryDirectoryPath(directory);
    if (Directory.Exists(path))
      Directory.Delete(path, true);
    SysFreeString(*(int*) directory);
    *(int*) directory = 0;
  }

  /// <summary>
  /// Makes a temporary folder and owns it.
  /// </summary>
  internal static unsafe AdhocResourcesDirectory* ConstructResourcesDirectory(AdhocResourcesDirectory* resources)
  {
    *(byte*) resources = 1;
    *(TemporaryDirectory**) ((byte*) resources + 4) = ConstructTemporaryDirectory((TemporaryDirectory*) @new((uint) sizeof(TemporaryDirectory)));
    return resources;
  }
}
