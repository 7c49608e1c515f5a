/*
 * Manages load and unload of a mixed native/managed module, and bridges native window, COM and
 * string structures to managed objects. Startup records a failure message in a GC-handle root
 * before each stage. If a later stage throws, Initialize reports the latest message and undoes its
 * app-domain count through Cleanup. DomainUnload and Cleanup share appDomainCount, and whichever
 * brings it to zero also tears down native state. Native structs keep managed objects as GCHandle
 * values stored in their first 4 bytes, which the Set/Get/Free helpers read back through
 * GCHandle.FromIntPtr. The window factories first test a model's type and then allocate and
 * construct a native window, freeing the raw block if construction throws.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using CrtImplementationDetails;
using Dorlalix.P5.Adhoc.Kernel.Impl.Visual;
using Dorlalix.P5.Adhoc.Kernel.Intf;
using Dorlalix.P5.Adhoc.Ui.Mvc;

internal partial class Module1
{
	/// <summary>
	/// Stores the AfxIsModuleDll result at offset 0 and the instance handle at offset 4, then sends
	/// an attach call (reason 1) only when that result is nonzero. ReleasePostDllMain reads the
	/// same two slots and sends the detach call (reason 0), so it depends on this having filled the
	/// holder first.
	/// </summary>
	internal unsafe static PostDllMain* InitializePostDllMain(PostDllMain* holder)
	{
		*(int*)holder = 0;
		*(int*)holder = AfxIsModuleDll();
		HINSTANCE__* instance = AfxGetInstanceHandleHelper();
		*(HINSTANCE__**)((byte*)holder + 4) = instance;
		if (*(int*)holder != 0)
		{
			InternalDllMain(instance, 1u, 0);
		}
		return holder;
	}

	internal unsafe static void ReleasePostDllMain(PostDllMain* holder)
	{
		if (*(int*)holder != 0)
		{
			InternalDllMain(*(HINSTANCE__**)((byte*)holder + 4), 0u, 0);
		}
	}

	internal unsafe static PostRawDllMain* InitializePostRawDllMain(PostRawDllMain* holder)
	{
		RawDllMain(null, 1u, 0);
		return holder;
	}

	/// <summary>
	/// Pairs the attach call with a detach registered through _atexit_m, so the reason-0 call runs
	/// when that exit list is processed.
	/// </summary>
	internal unsafe static void AttachRawDllMain()
	{
		RawDllMain(null, 1u, 0);
		_atexit_m(&DetachRawDllMain);
	}

	internal unsafe static void DetachRawDllMain()
	{
		RawDllMain(null, 0u, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		// Returns false only when the DllMain reason is 0 or 1 and the vcclrit reason is
		// uint.MaxValue. For example, reason 1 gives false, and reason 2 gives true.
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// Ignores the cookie and always returns 0.
	/// </summary>
	internal unsafe static int DoNothing(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitializationRequired()
	{
		// && binds tighter than ||, so either branch alone is enough: a pending DllMain init
		// without the process lock, or a pending vcclrit init without the domain lock while the
		// startup state is still at its default.
		return IsDllMainInitPending() && !nativeStartupLock || IsVcclritInitPending() && !nativeStartupLockDomain && __native_startup_state == default(__enative_startup_state);
	}

	internal static void ResetInitializedPerProcess()
	{
		initializedPerProcess = 0;
	}

	internal static void ResetUninitializedPerProcess()
	{
		uninitializedPerProcess = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetVtablesState()
	{
		vtablesState = default(Progress.State);
	}

	internal static void ResetNativeState()
	{
		nativeState = default(Progress.State);
	}

	internal static void ResetPerAppDomainState()
	{
		perAppDomainState = default(Progress.State);
	}

	internal static void ResetPerProcessState()
	{
		perProcessState = default(Progress.State);
	}

	internal unsafe static void LoadDefaultAppDomain(LanguageSupport* support)
	{
		// The text set here becomes the message Initialize reports if a later stage fails, so each
		// stage overwrites it with its own text before doing any work.
		SetRootTarget((GCRootString*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		DoDefaultDomainInitialization();
	}

	[DebuggerStepThrough]
	internal unsafe static void RegisterUninitializer(LanguageSupport* support)
	{
		SetRootTarget((GCRootString*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterDomainUnloadHandler(new EventHandler(DomainUnload));
	}

	internal static void AppExitCallback()
	{
		_app_exit_callback();
	}

	internal unsafe static int ExitCallback(void* cookie)
	{
		// needsCExit makes _cexit run at most once, and resetting the startup state to its default
		// lets IsInitializationRequired report true again afterwards.
		_exit_callback();
		nativeStartupLock = false;
		if (needsCExit)
		{
			_cexit();
			__native_startup_state = default(__enative_startup_state);
			needsCExit = false;
		}
		nativeStartupLockDomain = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// Interlocked.Exchange lets only the first caller through, even if the unload event is
		// raised again. Nothing happens unless per-process init was recorded.
		if (initializedPerProcess != 0 && Interlocked.Exchange(ref uninitializedPerProcess, 1) == 0)
		{
			// The decrement is read before the exit callback runs, so only the domain that takes
			// the count to zero calls UninitializeNative.
			bool lastDomain = Interlocked.Decrement(ref appDomainCount) == 0;
			_app_exit_callback();
			if (lastDomain)
			{
				UninitializeNative();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* support, Exception innerException)
	{
		try
		{
			// Repeats the DomainUnload teardown for a failed Initialize. Any error thrown here is
			// wrapped together with the load error, and the untyped catch also covers throws that
			// are not Exception.
			bool lastDomain = Interlocked.Decrement(ref appDomainCount) == 0;
			AppExitCallback();
			if (lastDomain)
			{
				UninitializeNative();
			}
		}
		catch (Exception exception)
		{
			ThrowNestedModuleException(innerException, exception);
		}
		catch
		{
			ThrowNestedModuleException(innerException, null);
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Initialize(LanguageSupport* support)
	{
		// Tells the catch blocks whether appDomainCount was raised. Cleanup decrements it, so
		// calling Cleanup without the increment would unbalance the count.
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetRootTarget((GCRootString*)support, "The C++ module failed to load.\n");
			// Putting the increment in the finally of an empty try inside a constrained region
			// keeps a thread abort from landing between the increment and setting counted.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref appDomainCount);
				counted = true;
			}
			InitializeModule(support);
		}
		catch (Exception exception)
		{
			if (counted)
			{
				Cleanup(support, exception);
			}
			// Reports whatever message the root holds at the moment of failure, either the generic
			// one set above or a more specific one left by a later stage.
			ThrowModuleLoadException(GetRootTarget((GCRootString*)support), exception);
		}
		catch
		{
			if (counted)
			{
				Cleanup(support, null);
			}
			ThrowModuleLoadException(GetRootTarget((GCRootString*)support), (Exception)null);
		}
	}

	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* support)
	{
		AllocateRoot((GCRootString*)support);
		return support;
	}

	internal unsafe static void DestroyLanguageSupport(LanguageSupport* support)
	{
		FreeRoot((GCRootString*)support);
	}

	[DebuggerStepThrough]
	internal unsafe static GCRootString* AllocateRoot(GCRootString* root)
	{
		// Allocates a normal handle with no target yet and stores its value as an Int32 in the
		// struct's first 4 bytes. GetRootTarget returns null until SetRootTarget runs.
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)root = handle.ToInt32();
		return root;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(GCRootString* root)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		handle.Free();
		*(int*)root = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static GCRootString* SetRootTarget(GCRootString* root, string text)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		handle.Target = text;
		return root;
	}

	internal unsafe static string GetRootTarget(GCRootString* root)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		return (string)handle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		// Returns a boxed GCHandle built from lockHandle, or null when that field is unset.
		if (lockHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(lockHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return GetLockObject() != null;
	}

	[DebuggerStepThrough]
	internal unsafe static void InitializeLock()
	{
		// Only the first call creates the monitor object and resets the count. Every call then
		// adds one, so two EnsureLock calls leave lockCount at 2, and the second
		// ReleaseLockReference destroys the lock.
		if (!IsLockInitialized())
		{
			object lockObject = new object();
			lockHandle = null;
			SetLockObject(lockObject);
			lockCount = 0;
		}
		lockCount = lockCount + 1;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLock()
	{
		bool acquired = false;
		// When no lock object exists, this returns false without touching Monitor. ReleaseLock
		// mirrors this, so a false result from either means nothing was entered or exited.
		if (IsLockInitialized())
		{
			Monitor.Enter(GetLockObject());
			acquired = true;
		}
		return acquired;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ReleaseLock()
	{
		bool released = false;
		if (IsLockInitialized())
		{
			Monitor.Exit(GetLockObject());
			released = true;
		}
		return released;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureLock()
	{
		InitializeLock();
		return IsLockInitialized();
	}

	[DebuggerStepThrough]
	internal static void ReleaseLockReference()
	{
		lockCount = lockCount - 1;
		if (lockCount == 0)
		{
			DestroyLock();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (EnsureLock())
		{
			// 128 bytes give 32 slots of 4 bytes each, which matches exitListSize. Begin equal to
			// end marks an empty list, and the begin pointer is stored encoded. The method returns
			// 0 if the lock could not be set up.
			IntPtr block = Marshal.AllocHGlobal(128);
			onExitBegin = (delegate*<void>*)_encode_pointer(block.ToPointer());
			onExitEnd = onExitBegin;
			exitListSize = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		// Unlike _initatexit_m, this returns 1 even when the lock is unavailable, in which case
		// the app-domain list is left unset.
		if (EnsureLock())
		{
			IntPtr block = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(block.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		ModuleHandle module = GetThisModuleHandle();
		// Treats the pointer's value as a metadata token of this module and returns the
		// native-callable entry point of the method it resolves to.
		RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
		IntPtr pointer = method.GetFunctionPointer();
		return (delegate*<void*>)pointer.ToPointer();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ref_equ(object lhs, object rhs)
	{
		return object.ReferenceEquals(lhs, rhs);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ComboBoxFactoryContains(AdhocComboBoxVisualizerWndFactory* factory, AdhocVisualizer model)
	{
		// A null model is rejected. Otherwise the check passes for AdhocComboBoxVisualizer or any
		// subclass, which is what the cast in the create method relies on.
		if (object.ReferenceEquals(null, model))
		{
			return false;
		}
		return typeof(AdhocComboBoxVisualizer).IsAssignableFrom(model.GetType());
	}

	internal unsafe static AdhocVisualizerWnd* ComboBoxFactoryCreateVisualizerWindow(AdhocComboBoxVisualizerWndFactory* factory, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
	{
		// If construction throws, including an InvalidCastException from a model that fails the
		// Contains check, constructed stays false. The finally then hands the raw block to the
		// unwind helper together with DeletePointer. A null allocation yields a null window and no
		// exception.
		AdhocComboBoxVisualizerWnd* window = (AdhocComboBoxVisualizerWnd*)@new(192u);
		bool constructed = false;
		AdhocComboBoxVisualizerWnd* result;
		try
		{
			if (window != null)
			{
				result = ConstructComboBoxVisualizerWnd(window, (AdhocComboBoxVisualizer)model, controller, frame);
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&DeletePointer, window);
			}
		}
		return (AdhocVisualizerWnd*)result;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeComboBoxVisualizerRoot(GCRootComboBoxVisualizer* root)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static void DeletePointer(void* pointer)
	{
		delete(pointer);
	}

	internal unsafe static void DestroyHtmlWnd(AdhocHtmlWnd* window)
	{
		DestroyHtmlView((CHtmlView*)window);
	}

	internal unsafe static void ExpressReportOnDataChanged(AdhocExpressReportVisualizerWnd* window, IData data)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ExpressReportFactoryContains(AdhocExpressReportVisualizerWndFactory* factory, AdhocVisualizer model)
	{
		if (object.ReferenceEquals(null, model))
		{
			return false;
		}
		return typeof(P5ExpressReportVisualizer).IsAssignableFrom(model.GetType());
	}

	internal unsafe static AdhocVisualizerWnd* ExpressReportFactoryCreateVisualizerWindow(AdhocExpressReportVisualizerWndFactory* factory, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
	{
		// Same allocate, construct and free-on-throw pattern as the combo box factory, with a
		// 352-byte block and a P5ExpressReportVisualizer model.
		AdhocExpressReportVisualizerWnd* window = (AdhocExpressReportVisualizerWnd*)@new(352u);
		bool constructed = false;
		AdhocExpressReportVisualizerWnd* result;
		try
		{
			if (window != null)
			{
				result = ConstructExpressReportVisualizerWnd(window, (P5ExpressReportVisualizer)model, controller, frame);
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&DeletePointer, window);
			}
		}
		return (AdhocVisualizerWnd*)result;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeExpressReportVisualizerRoot(GCRootExpressReportVisualizer* root)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static void DestroyFlashWnd(AdhocFlashWnd* window)
	{
		DestroyWindowObject((CWnd*)window);
	}

	internal unsafe static void ReleaseFlashVarsBuilder(AdhocFlashVarsBuilder* builder)
	{
		// The first 4 bytes hold the shared string data. Zeroing them after one release makes a
		// second call do nothing.
		uint data = (uint)(*(int*)builder);
		if (data != 0u)
		{
			ReleaseBstrData((_bstr_t.Data_t*)data);
			*(int*)builder = 0;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FlashMapFactoryContains(AdhocFlashMapVisualizerWndFactory* factory, AdhocVisualizer model)
	{
		if (object.ReferenceEquals(null, model))
		{
			return false;
		}
		return typeof(FlashMapVisualizer).IsAssignableFrom(model.GetType());
	}

	internal unsafe static AdhocVisualizerWnd* FlashMapFactoryCreateVisualizerWindow(AdhocFlashMapVisualizerWndFactory* factory, AdhocVisualizer model, AdhocController controller, AdhocFrameWnd* frame)
	{
		// Same pattern with a 196-byte block and a FlashMapVisualizer model.
		AdhocFlashMapVisualizerWnd* window = (AdhocFlashMapVisualizerWnd*)@new(196u);
		bool constructed = false;
		AdhocFlashMapVisualizerWnd* result;
		try
		{
			if (window != null)
			{
				result = ConstructFlashMapVisualizerWnd(window, (FlashMapVisualizer)model, controller, frame);
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&DeletePointer, window);
			}
		}
		return (AdhocVisualizerWnd*)result;
	}

	internal unsafe static int GetTypeInfoCount(ATL.DispatchImpl* dispatch, uint* pctinfo)
	{
		// A null out-pointer returns an error HRESULT. Otherwise the method reports one type info
		// and returns 0.
		if (pctinfo == null)
		{
			return -2147467261;
		}
		*pctinfo = 1u;
		return 0;
	}

	/// <summary>
	/// Neither AddRef nor Release keeps a count. Both always return 1.
	/// </summary>
	internal unsafe static uint AddRef(ATL.ComObjectGlobal* instance)
	{
		return 1u;
	}

	internal unsafe static uint Release(ATL.ComObjectGlobal* instance)
	{
		return 1u;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeAppObjectRoot(GCRootAppObject* root)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		handle.Free();
		*(int*)root = 0;
	}

	internal static void InitializeObjectMapClsid()
	{
		objectMapClsid = GUID_NULL;
	}

	internal static void InitializeObjectMapLibid()
	{
		objectMapLibid = GUID_NULL;
	}

	internal unsafe static void ClearVariant(ATL.CComVariant* variant)
	{
		VariantClear((tagVARIANT*)variant);
	}

	internal unsafe static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		byte* first = (byte*)rguid1;
		byte* second = (byte*)rguid2;
		// Compares all 16 bytes and stops at the first difference. It returns 1 or 0, not a bool.
		for (int index = 0; index < 16; index++)
		{
			if (first[index] != second[index])
			{
				return 0;
			}
		}
		return 1;
	}

	internal unsafe static int InlineIsEqualUnknown(_GUID* rguid1)
	{
		int result;
		// Compares the GUID as four 32-bit words against fixed constant words.
		if (*(int*)rguid1 == 0 && *(int*)((byte*)rguid1 + 4) == 0 && *(int*)((byte*)rguid1 + 8) == 192 && *(int*)((byte*)rguid1 + 12) == 1174405120)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal unsafe static int InlineIsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		int result;
		// Same 16 bytes as IsEqualGUID, compared as four 32-bit words instead of byte by byte.
		if (*(int*)rguid1 == *(int*)rguid2 && *(int*)((byte*)rguid1 + 4) == *(int*)((byte*)rguid2 + 4) && *(int*)((byte*)rguid1 + 8) == *(int*)((byte*)rguid2 + 8) && *(int*)((byte*)rguid1 + 12) == *(int*)((byte*)rguid2 + 12))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal unsafe static void Unlock(ATL.CritSecLock* lockObject)
	{
		// The byte at offset 4 is the locked flag. Clearing it after leaving the section makes a
		// second Unlock a no-op.
		if (*((byte*)lockObject + 4) != 0)
		{
			LeaveCriticalSection(*(int*)lockObject);
			*((byte*)lockObject + 4) = 0;
		}
	}

	internal unsafe static void FreeStringDispid(ATL.CComTypeInfoHolder.stringdispid* holder)
	{
		SysFreeString(*(int*)holder);
	}

	internal unsafe static void FreeBstr(ATL.CComBSTR* bstr)
	{
		SysFreeString(*(int*)bstr);
	}

	internal unsafe static int DispEventAdvise(ATL._IDispEvent* dispEvent, IUnknown* punk)
	{
		_GUID* iid = (_GUID*)((byte*)dispEvent + 20);
		// Fills the event IID at offset 20 and the version words at offsets 36 and 38 using the
		// GUID at offset 4, and returns any failing HRESULT unchanged.
		int hr = QueryAndGetEventIIDs(punk, (_GUID*)((byte*)dispEvent + 4), iid, (ushort*)((byte*)dispEvent + 36), (ushort*)((byte*)dispEvent + 38));
		if (hr < 0)
		{
			return hr;
		}
		uint* cookie = (uint*)((byte*)dispEvent + 40);
		// The cookie at offset 40 must still hold the value that DispEventUnadvise writes back.
		// Advise, unadvise, advise therefore works, while advising twice in a row throws.
		if (*(int*)cookie != -16843010)
		{
			ThrowOleExceptionFromHR(-2147467259);
		}
		return AtlAdvise(punk, (IUnknown*)dispEvent, iid, cookie);
	}

	internal unsafe static uint ReleaseBstrData(_bstr_t.Data_t* data)
	{
		// The reference count sits at offset 8. At zero, the method frees the string at offset 0
		// with SysFreeString, the array at offset 4 with DeleteArray, and then the block itself.
		// It returns the count after the decrement.
		uint count = (uint)InterlockedDecrement((int*)((byte*)data + 8));
		if (count == 0u && data != null)
		{
			uint wideString = (uint)(*(int*)data);
			if (wideString != 0u)
			{
				SysFreeString(wideString);
			}
			uint narrowString = (uint)(*(int*)((byte*)data + 4));
			if (narrowString != 0u)
			{
				DeleteArray(narrowString);
			}
			delete(data);
		}
		return count;
	}

	internal unsafe static void ReleaseBstr(_bstr_t* bstr)
	{
		uint data = (uint)(*(int*)bstr);
		if (data != 0u)
		{
			ReleaseBstrData((_bstr_t.Data_t*)data);
			*(int*)bstr = 0;
		}
	}

	internal unsafe static void CheckedMemcpy(void* _S1, uint _S1max, void* _S2, uint _N)
	{
		// Results 0 and 80 return normally, and 12 raises the memory exception. Any other result
		// reaches the invalid-argument throw.
		switch (memcpy_s(_S1, _S1max, _S2, _N))
		{
		case 0:
		case 80:
			return;
		case 12:
			AfxThrowMemoryException();
			break;
		}
		AfxThrowInvalidArgException();
	}

	internal unsafe static int DispEventUnadvise(ATL._IDispEvent* dispEvent, IUnknown* punk)
	{
		_GUID* iid = (_GUID*)((byte*)dispEvent + 20);
		int hr = QueryAndGetEventIIDs(punk, (_GUID*)((byte*)dispEvent + 4), iid, (ushort*)((byte*)dispEvent + 36), (ushort*)((byte*)dispEvent + 38));
		if (hr < 0)
		{
			return hr;
		}
		int result = AtlUnadvise(punk, iid, (uint)(*(int*)((byte*)dispEvent + 40)));
		*(int*)((byte*)dispEvent + 40) = -16843010;
		return result;
	}

	internal static void ThrowOleExceptionFromHR(int hr)
	{
		// One specific HRESULT becomes a memory exception. All other values go to
		// AfxThrowOleException with the HRESULT.
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	internal unsafe static void DestroySimpleButton(AdhocSimpleButton* button)
	{
		DestroyImageList((CImageList*)((byte*)button + 24));
	}

	internal unsafe static AdhocVisualizerWnd* GetVisualizerWindow(AdhocFrameWnd* frame)
	{
		// Offset 112 of the frame holds the visualizer window pointer.
		return (AdhocVisualizerWnd*)(*(int*)((byte*)frame + 112));
	}

	internal unsafe static void FrameDefaultHandler(AdhocFrameWnd* frame)
	{
	}

	internal unsafe static void FrameOnMouseLeave(AdhocFrameWnd* frame)
	{
		// Both mouse handlers repaint the frame. Leaving hides the button at offset 116, and
		// FrameOnMouseMove shows it again.
		InvalidateWnd((CWnd*)frame);
		HideButton((AdhocSimpleButton*)((byte*)frame + 116));
	}

	internal unsafe static void FrameOnMouseMove(AdhocFrameWnd* frame, uint nFlags, CPoint point)
	{
		InvalidateWnd((CWnd*)frame);
		ShowButton((AdhocSimpleButton*)((byte*)frame + 116));
	}

	internal unsafe static int FrameOnCommand(AdhocFrameWnd* frame, uint wParam, int lParam)
	{
		// Command 1 resolves the view (root at offset 84) and the controller (root at offset 92)
		// and asks the controller to refresh. It returns 1 when handled and 0 for any other
		// command.
		if (wParam == 1u)
		{
			GCHandle viewHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)frame + 84)));
			IAdhocVisualItemView view = (IAdhocVisualItemView)viewHandle.Target;
			GCHandle controllerHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)frame + 92)));
			((AdhocController)controllerHandle.Target).OnFrameRefresh((UiAdhocFrameView)view);
			return 1;
		}
		return 0;
	}

	internal unsafe static AFX_MSGMAP* FrameGetMessageMap(AdhocFrameWnd* frame)
	{
		return GetFrameMessageMap();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FrameFactoryContains(AdhocFrameWndFactory* factory, P5AdhocVisualItem model)
	{
		if (object.ReferenceEquals(null, model))
		{
			return false;
		}
		// Accepts P5AdhocFrame or any subclass. A null model returns false.
		return typeof(P5AdhocFrame).IsAssignableFrom(model.GetType());
	}

	internal unsafe static AdhocVisualItemWnd* FrameFactoryCreateWindow(AdhocFrameWndFactory* factory, P5AdhocVisualItem model, AdhocController controller, AdhocContainerWnd* owner)
	{
		// Same free-on-throw pattern as the visualizer factories, with a 248-byte frame window
		// built for a P5AdhocFrame model.
		AdhocFrameWnd* window = (AdhocFrameWnd*)@new(248u);
		bool constructed = false;
		AdhocFrameWnd* result;
		try
		{
			if (window != null)
			{
				result = ConstructFrameWnd(window, (P5AdhocFrame)model, controller, owner);
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&DeletePointer, window);
			}
		}
		return (AdhocVisualItemWnd*)result;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeAdhocFrameRoot(GCRootAdhocFrame* root)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static P5AdhocFrame GetAdhocFrameRootTarget(GCRootAdhocFrame* root)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
		// The cast throws if the handle holds some other type. A handle whose target was never set
		// returns null.
		return (P5AdhocFrame)handle.Target;
	}

	internal unsafe static uint GetChartTypeIconId(AdhocFusionChartVisualizerWnd* window, AdhocChartType chartType)
	{
		// The icon IDs are not evenly spaced (0 gives 39157, but 1 gives 39159), so they cannot be
		// computed as an offset. Any chart type outside 0–19 returns 0.
		switch ((int)chartType)
		{
		case 0:
			return 39157u;
		case 1:
			return 39159u;
		case 2:
			return 39160u;
		case 3:
			return 39161u;
		case 4:
			return 39163u;
		case 5:
			return 39164u;
		case 6:
			return 39165u;
		case 7:
			return 39166u;
		case 8:
			return 39167u;
		case 9:
			return 39168u;
		case 10:
			return 39169u;
		case 11:
			return 39170u;
		case 12:
			return 39173u;
		case 13:
			return 39174u;
		case 14:
			return 39175u;
		case 15:
			return 39176u;
		case 16:
			return 39178u;
		case 17:
			return 39187u;
		case 18:
			return 39190u;
		case 19:
			return 39191u;
		default:
			return 0u;
		}
	}
}
