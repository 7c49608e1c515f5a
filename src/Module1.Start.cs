/*
 * Starts this module when it loads and keeps the state and exit lists that let it shut down later.
 * StartModule puts a language-support context on the stack for the staged start-up.
 * InitializeModule resets every state flag, records the message of the stage under way in that
 * context, and marks each stage Started and then Completed. InitializeNative constructs the native
 * statics, including the window factory registries, and guards itself with __native_startup_state
 * so that work is done only once. Clean-up functions are kept as encoded pointers in growable
 * per-process and per-appdomain lists, which the exit callbacks each run once, last in first out,
 * under a lock whose object is held through a GCHandle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using CrtImplementationDetails;

internal enum __enative_startup_state
{
  __uninitialized,
  __initializing,
  __initialized,
}

/// <summary>
/// The module's start: its state, the staged initialization the module initializer runs, the exit
/// lists and the lock object behind them.
/// </summary>
internal partial class Module1
{
  /// <summary>
  /// uint.MaxValue means no reason has been recorded; IsDllMainInitPending is true only while the
  /// value is 1.
  /// </summary>
  internal static uint __native_dllmain_reason = uint.MaxValue;
  internal static uint __native_vcclrit_reason = uint.MaxValue;
  /// <summary>
  /// The default value is __uninitialized, which is the only state in which InitializeNative does
  /// its work.
  /// </summary>
  internal static __enative_startup_state __native_startup_state;
  internal static bool nativeStartupLock;
  internal static bool nativeStartupLockDomain;
  internal static bool needsCExit;
  internal static int initializedPerProcess;
  internal static int uninitializedPerProcess;
  internal static bool isDefaultDomain;
  internal static int appDomainCount;
  /// <summary>
  /// These four stage states default to NotStarted, and InitializeModule resets each one before it
  /// starts.
  /// </summary>
  internal static Progress.State vtablesState;
  internal static Progress.State nativeState;
  internal static Progress.State perAppDomainState;
  internal static Progress.State perProcessState;
  /// <summary>
  /// A GCHandle turned into a pointer; null means no lock object has been set.
  /// </summary>
  internal static unsafe void* lockHandle;
  internal static int lockCount;
  /// <summary>
  /// The begin and end of the per-process exit list are stored encoded and are decoded before each
  /// use.
  /// </summary>
  internal static unsafe void* onExitBegin;
  internal static unsafe void* onExitEnd;
  /// <summary>
  /// Counts the list's 4-byte slots. A value of 0 means the list is not set up or has already been
  /// run, and _atexit_m then adds nothing.
  /// </summary>
  internal static uint exitListSize;
  internal static unsafe void* __onexitbegin_app_domain;
  internal static unsafe void* __onexitend_app_domain;
  internal static uint __exit_list_size_app_domain;
  internal static _GUID GUID_NULL;
  internal static _GUID objectMapClsid;
  internal static _GUID objectMapLibid;
  /// <summary>
  /// Set by InitializeNative and released through the exit list by ReleaseModulePostDllMain.
  /// </summary>
  internal static unsafe PostDllMain* postDllMain;

  /// <summary>
  /// The start of this library, run when the module loads.
  /// </summary>
  [ModuleInitializer]
  internal static unsafe void StartModule()
  {
    // The context lives on this stack frame, and its GCRootString is where each stage's failure
    // message is written.
    LanguageSupport support;
    ConstructLanguageSupport(&support);
    try
    {
      // DestroyLanguageSupport in the finally runs even when start-up throws, so the context's
      // root is let go on both paths.
      Initialize(&support);
    }
    finally
    {
      DestroyLanguageSupport(&support);
    }
  }

  internal static unsafe void InitializeModule(LanguageSupport* support)
  {
    ResetInitializedPerProcess();
    ResetUninitializedPerProcess();
    ResetIsDefaultDomain();
    ResetVtablesState();
    ResetNativeState();
    ResetPerAppDomainState();
    ResetPerProcessState();
    InitializeObjectMapClsid();
    InitializeObjectMapLibid();
    // Each SetRootTarget call replaces the message, so a failure reports the stage that was under
    // way when it happened.
    SetRootTarget((GCRootString*) support, "The C++ module failed to load during vtable initialization.\n");
    // The vtable stage does no work between Started and Completed.
    vtablesState = Progress.State.Started;
    vtablesState = Progress.State.Completed;
    SetRootTarget((GCRootString*) support, "The C++ module failed to load during process initialization.\n");
    perProcessState = Progress.State.Started;
    // Sets up the per-process exit list; initializedPerProcess is marked only after this call
    // returns.
    _initatexit_m();
    initializedPerProcess = 1;
    perProcessState = Progress.State.Completed;
    SetRootTarget((GCRootString*) support, "The C++ module failed to load during native initialization.\n");
    // The default appdomain goes through LoadDefaultAppDomain; any other domain calls
    // InitializeNative directly.
    isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
    if (isDefaultDomain)
      LoadDefaultAppDomain(support);
    else
      InitializeNative();
    SetRootTarget((GCRootString*) support, "The C++ module failed to load during appdomain initialization.\n");
    perAppDomainState = Progress.State.Started;
    _initatexit_app_domain();
    perAppDomainState = Progress.State.Completed;
    // The last step, made after every stage has completed.
    RegisterUninitializer(support);
  }

  internal static void DoDefaultDomainInitialization()
  {
    // Marks the domain lock before the shared native initialization runs.
    nativeStartupLockDomain = true;
    InitializeNative();
  }

  /// <summary>
  /// Constructs the module's native statics once: the PostDllMain holder, the raw DllMain attach and
  /// the factory registries, each released by the exit list.
  /// </summary>
  internal static unsafe void InitializeNative()
  {
    // The state becomes Started and then Completed even when the native statics already exist and
    // the block is skipped.
    nativeState = Progress.State.Started;
    // Only the first call finds __uninitialized; the state changes to __initializing at once, so a
    // later call skips the block.
    if (__native_startup_state == __enative_startup_state.__uninitialized)
    {
      __native_startup_state = __enative_startup_state.__initializing;
      nativeStartupLock = true;
      // Memory comes from @new and the release is put on the exit list right away; being added
      // first here, it runs after entries added later, because the list runs last in first out.
      postDllMain = InitializePostDllMain((PostDllMain*) @new((uint) sizeof(PostDllMain)));
      _atexit_m(&ReleaseModulePostDllMain);
      AttachRawDllMain();
      // Must come before any window is built, because CreateItemWnd and CreateVisualizerWnd read
      // these registries.
      ConstructFactoryRegistries();
      RegisterExitHandler();
      // Set only after every step above has returned, and UninitializeNative checks for this
      // value.
      __native_startup_state = __enative_startup_state.__initialized;
      needsCExit = true;
    }
    nativeState = Progress.State.Completed;
  }

  internal static unsafe void ReleaseModulePostDllMain()
  {
    // Release comes before delete, and the pointer is then cleared so it no longer points at freed
    // memory.
    ReleasePostDllMain(postDllMain);
    delete(postDllMain);
    postDllMain = null;
  }

  internal static void RegisterDomainUnloadHandler(EventHandler handler)
  {
    // The same handler is hooked to both the domain-unload and the process-exit events.
    AppDomain.CurrentDomain.DomainUnload += handler;
    AppDomain.CurrentDomain.ProcessExit += handler;
  }

  internal static unsafe void UninitializeNative()
  {
    // Runs the exit callback only after native start-up has finished completely.
    if (__native_startup_state == __enative_startup_state.__initialized)
      ExitCallback(null);
  }

  /// <summary>
  /// Appends the encoded function to the per-process list under the module lock. The list size
  /// counts the 4-byte slots of its block; an entry takes a pointer's width, and a full list doubles.
  /// </summary>
  internal static unsafe int _atexit_m(delegate*<void> function)
  {
    // Returns 0 and adds nothing when the list is not set up or already run, or when the lock
    // cannot be taken; in that case the finally is not entered and ReleaseLock is not called.
    if (exitListSize == 0U || !AcquireLock())
      return 0;
    try
    {
      byte* begin = (byte*) _decode_pointer(onExitBegin);
      byte* end = (byte*) _decode_pointer(onExitEnd);
      // Grows the list when the next entry would pass the end of the block. With 32 slots the
      // block is 128 bytes; with 8-byte pointers, after 16 entries end is begin + 128, and 136 >
      // 128 leads to a reallocation to 32 * 8 = 256 bytes, with the size set to 64.
      if (end + sizeof(void*) > begin + exitListSize * 4U)
      {
        byte* grown = (byte*) Marshal.ReAllocHGlobal((IntPtr) begin, (IntPtr) (exitListSize * 8U));
        // The reallocation may move the block, so end is rebased to the same offset inside the new
        // block.
        end = grown + (end - begin);
        onExitBegin = _encode_pointer(grown);
        exitListSize *= 2U;
      }
      *(void**) end = _encode_pointer(function);
      // The new end is stored only after the entry has been written into its slot.
      onExitEnd = _encode_pointer(end + sizeof(void*));
      return 1;
    }
    finally
    {
      ReleaseLock();
    }
  }

  internal static unsafe void _exit_callback()
  {
    if (exitListSize == 0U)
      return;
    // Zeroed before the list runs, so a repeated call returns early and _atexit_m refuses new
    // entries during the run and after it.
    exitListSize = 0U;
    RunExitList(ref onExitBegin, ref onExitEnd);
  }

  internal static unsafe void _app_exit_callback()
  {
    if (__exit_list_size_app_domain == 0U)
      return;
    __exit_list_size_app_domain = 0U;
    RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
  }

  /// <summary>
  /// Runs the list last-in first-out, frees it and gives back the lock reference its start took.
  /// </summary>
  private static unsafe void RunExitList(ref void* encodedBegin, ref void* encodedEnd)
  {
    void** begin = (void**) _decode_pointer(encodedBegin);
    void** end = (void**) _decode_pointer(encodedEnd);
    // Both stored pointers are cleared before any entry runs, so the stored list is already empty
    // while the entries execute.
    encodedBegin = encodedEnd = null;
    // The pre-decrement runs the entries from the last to the first: with 3 entries, end starts at
    // begin + 3, so indexes 2, 1 and 0 run, and the loop stops once end is below begin.
    while (--end >= begin)
      ((delegate*<void>) _decode_pointer(*end))();
    Marshal.FreeHGlobal((IntPtr) begin);
    ReleaseLockReference();
  }

  internal static object GetLockObject()
  {
    ValueType handle = GetLockHandle();
    // Returns null when no handle has been allocated yet.
    return handle == null ? null : ((GCHandle) handle).Target;
  }

  internal static unsafe void SetLockObject(object lockObject)
  {
    // The first call allocates the handle, and later calls only retarget it, so one handle serves
    // for the whole lifetime.
    if (lockHandle == null)
      lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(lockObject)).ToPointer();
    else
    {
      GCHandle handle = (GCHandle) GetLockHandle();
      handle.Target = lockObject;
    }
  }

  internal static unsafe void DestroyLock()
  {
    ValueType handle = GetLockHandle();
    if (handle != null)
    {
      ((GCHandle) handle).Free();
      // Cleared so that GetLockObject returns null afterwards and a later SetLockObject allocates
      // a new handle.
      lockHandle = null;
    }
  }

  /// <summary>
  /// The bool is marshalled as a single byte.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsDllMainInitPending() => __native_dllmain_reason == 1U;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsVcclritInitPending() => __native_vcclrit_reason == 1U;

  internal static void ThrowModuleLoadException(string message, Exception innerException) => throw new ModuleLoadException(message, innerException);

  /// <summary>
  /// Keeps the first failure as the inner exception and the failure during clean-up as
  /// NestedException.
  /// </summary>
  internal static void ThrowNestedModuleException(Exception innerException, Exception nestedException) => throw new ModuleLoadException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
}
