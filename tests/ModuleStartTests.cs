/*
 * Checks the module's native start-up and shutdown bookkeeping. This covers the phase states, the
 * process and app-domain exit lists, the reference-counted start-up lock, domain unload, the
 * load-reason checks and the PostDllMain attach counter. Each test saves the static fields it
 * changes and puts them back in a finally block, because other code in the same process reads
 * them.
 */
using CrtImplementationDetails;
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using static Module1;

/// <summary>
/// These tests change the module's own start-up state, so they share one class and run one at a
/// time; each puts back what it changed.
/// </summary>
public unsafe class ModuleStartTests
{
  /// <summary>
  /// The list is static because the exit lists hold function pointers to the static methods below,
  /// which record the order they ran in.
  /// </summary>
  private static readonly List<int> ran = new List<int>();

  private static void First() => ran.Add(1);

  private static void Second() => ran.Add(2);

  private static void Third() => ran.Add(3);

  [Fact]
  public void TheModuleStartedWhenItLoaded()
  {
    Assert.Equal(new[] { Progress.State.Completed, Progress.State.Completed, Progress.State.Completed, Progress.State.Completed }, new[] { vtablesState, perProcessState, nativeState, perAppDomainState });
    Assert.Equal(1, initializedPerProcess);
    Assert.NotEqual(0U, exitListSize);
    Assert.True(viewFactories != null && visualizerWndFactories != null);
    // The private DomainUnload field of AppDomain is read by reflection to see that the module
    // registered its own handler on that event.
    EventHandler unload = (EventHandler) typeof(AppDomain).GetField("DomainUnload", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
    Assert.Contains(unload.GetInvocationList(), handler => handler.Method.Name == "DomainUnload");
  }

  [Fact]
  public void ExitListsRunLastInFirstOutOnce()
  {
    // The module's live exit-list pointers and size are saved, because _initatexit_m below starts
    // a new list over them.
    void* begin = onExitBegin, end = onExitEnd;
    uint size = exitListSize;
    try
    {
      ran.Clear();
      _initatexit_m();
      exitListSize = 1U;
      _atexit_m(&First);
      _atexit_m(&Second);
      _atexit_m(&Third);
      _exit_callback();
      // The second callback adds nothing, so each entry runs once, in reverse order of
      // registration.
      _exit_callback();
      Assert.Equal(new[] { 3, 2, 1 }, ran);
      // After the exit callback has run, registering again returns 0.
      Assert.Equal(0, _atexit_m(&First));
    }
    finally
    {
      onExitBegin = begin;
      onExitEnd = end;
      exitListSize = size;
    }
    ran.Clear();
    _initatexit_app_domain();
    AddToAppDomainList(&First);
    AddToAppDomainList(&Second);
    _app_exit_callback();
    _app_exit_callback();
    Assert.Equal(new[] { 2, 1 }, ran);
  }

  /// <summary>
  /// An entry is added by decoding the list end, storing the encoded pointer there and storing the
  /// encoded end one slot further on.
  /// </summary>
  private static void AddToAppDomainList(delegate*<void> function)
  {
    void** end = (void**) _decode_pointer(__onexitend_app_domain);
    *end = _encode_pointer(function);
    __onexitend_app_domain = _encode_pointer(end + 1);
  }

  [Fact]
  public void TheLockCountsItsReferences()
  {
    void* handle = lockHandle;
    int count = lockCount;
    try
    {
      lockHandle = null;
      // With no handle, acquiring and releasing both report false.
      Assert.False(AcquireLock());
      Assert.False(ReleaseLock());
      InitializeLock();
      InitializeLock();
      Assert.Equal(2, lockCount);
      Assert.True(AcquireLock());
      Assert.True(ReleaseLock());
      // Two InitializeLock calls give a count of 2, so the lock stays initialized after the first
      // release and is gone after the second.
      ReleaseLockReference();
      Assert.True(IsLockInitialized());
      ReleaseLockReference();
      Assert.False(IsLockInitialized());
    }
    finally
    {
      lockHandle = handle;
      lockCount = count;
    }
  }

  [Fact]
  public void DomainUnloadRunsItsExitWorkOnce()
  {
    int domains = appDomainCount;
    try
    {
      ran.Clear();
      // Starting from two domains, two unloads run Third once and lower the count only once, to 1.
      appDomainCount = 2;
      _initatexit_app_domain();
      AddToAppDomainList(&Third);
      DomainUnload(null, EventArgs.Empty);
      DomainUnload(null, EventArgs.Empty);
      Assert.Equal(new[] { 3 }, ran);
      Assert.Equal(1, appDomainCount);
    }
    finally
    {
      uninitializedPerProcess = 0;
      appDomainCount = domains;
    }
  }

  [Fact]
  public void ManagedCodeSafetyAndInitializationFollowTheReasonsAndLocks()
  {
    uint dllMain = __native_dllmain_reason, vcclrit = __native_vcclrit_reason;
    bool startupLock = nativeStartupLock, domainLock = nativeStartupLockDomain;
    __enative_startup_state state = __native_startup_state;
    try
    {
      // Rows are (reason, managed reason, expected). Reason 1 or 0 with no managed reason is
      // unsafe, reason 2 is safe, and reason 1 becomes safe once the managed reason is also 1.
      foreach ((uint reason, uint managedReason, bool safe) in new[] { (uint.MaxValue, uint.MaxValue, true), (1U, uint.MaxValue, false), (0U, uint.MaxValue, false), (2U, uint.MaxValue, true), (1U, 1U, true) })
      {
        (__native_dllmain_reason, __native_vcclrit_reason) = (reason, managedReason);
        Assert.Equal(safe, IsSafeForManagedCode());
      }
      // Rows add the process lock, the domain lock and the start-up state. For example, reason 2
      // with managed reason 1, process lock held and state uninitialized needs initialization, but
      // not if the domain lock is also held or the state is already initialized.
      foreach ((uint reason, uint managedReason, bool held, bool domainHeld, __enative_startup_state started, bool required) in new[]
      {
        (1U, uint.MaxValue, false, true, __enative_startup_state.__initialized, true), (1U, uint.MaxValue, true, false, __enative_startup_state.__uninitialized, false),
        (2U, 1U, true, false, __enative_startup_state.__uninitialized, true), (2U, 1U, true, true, __enative_startup_state.__uninitialized, false),
        (2U, 1U, true, false, __enative_startup_state.__initialized, false),
      })
      {
        (__native_dllmain_reason, __native_vcclrit_reason, nativeStartupLock, nativeStartupLockDomain, __native_startup_state) = (reason, managedReason, held, domainHeld, started);
        Assert.Equal(required, IsInitializationRequired());
      }
    }
    finally
    {
      (__native_dllmain_reason, __native_vcclrit_reason, nativeStartupLock, nativeStartupLockDomain, __native_startup_state) = (dllMain, vcclrit, startupLock, domainLock, state);
    }
  }

  [Fact]
  public void PostDllMainForwardsTheAttachOfADllAndItsDetach()
  {
    int attached = InternalDllMainAttached;
    PostDllMain* holder = Native.New<PostDllMain>();
    InitializePostDllMain(holder);
    // Initializing sets the holder's first int to 1 and raises the attach count by one, and
    // releasing lowers it again.
    Assert.Equal(1, *(int*) holder);
    Assert.Equal(attached + 1, InternalDllMainAttached);
    ReleasePostDllMain(holder);
    Assert.Equal(attached, InternalDllMainAttached);
    *(int*) holder = 0;
    // With the first int cleared, release leaves the attach count as it is.
    ReleasePostDllMain(holder);
    Assert.Equal(attached, InternalDllMainAttached);
  }
}
