// Stand-in for the C runtime the native half links: the heap behind new/delete and calloc/free,
// memcpy_s/memmove_s, pointer encoding, _cexit, the unwind helper, interlocked counters and
// critical sections. The heap is one arena mapped below 2 GB, so every native pointer the module
// makes fits the 32-bit slots of its layouts.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
  private const int ArenaSize = 64 << 20;
  private static readonly object heapLock = new object();
  private static readonly Dictionary<uint, Stack<IntPtr>> freeBlocks = new Dictionary<uint, Stack<IntPtr>>();
  private static readonly Dictionary<int, object> criticalSections = new Dictionary<int, object>();
  private static readonly long pointerCookie = new Random().Next(1, int.MaxValue);
  private static unsafe byte* arenaNext;
  private static unsafe byte* arenaEnd;

  [DllImport("libc")]
  private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

  /// <summary>
  /// Blocks carry their size in an 8-byte header; freed blocks are kept by size and reused. Every
  /// block is handed out zeroed.
  /// </summary>
  private static unsafe void* AllocateLow(uint size)
  {
    uint blockSize = (size + 15U) & ~7U;
    lock (heapLock)
    {
      for (long hint = 0x10000000; arenaNext == null && hint < 0x80000000L - ArenaSize; hint += 0x8000000)
      {
        // MAP_FIXED_NOREPLACE | MAP_PRIVATE | MAP_ANONYMOUS, read and write.
        IntPtr arena = mmap(new IntPtr(hint), new UIntPtr(ArenaSize), 3, 0x100022, -1, IntPtr.Zero);
        if (arena.ToInt64() == hint)
        {
          arenaNext = (byte*) arena;
          arenaEnd = arenaNext + ArenaSize;
        }
      }
      byte* block;
      if (freeBlocks.TryGetValue(blockSize, out Stack<IntPtr> reusable) && reusable.Count > 0)
        block = (byte*) reusable.Pop();
      else if (arenaNext != null && arenaNext + blockSize <= arenaEnd)
      {
        block = arenaNext;
        arenaNext += blockSize;
      }
      else
        return null;
      *(uint*) block = blockSize;
      for (uint k = 8U; k < blockSize; k++)
        block[k] = 0;
      return block + 8;
    }
  }

  internal static unsafe void* @new(uint size) => AllocateLow(size);

  internal static unsafe void* calloc(uint count, uint size) => AllocateLow(count * size);

  internal static unsafe void free(void* memory)
  {
    if (memory == null)
      return;
    byte* block = (byte*) memory - 8;
    lock (heapLock)
    {
      uint blockSize = *(uint*) block;
      if (!freeBlocks.TryGetValue(blockSize, out Stack<IntPtr> reusable))
        freeBlocks[blockSize] = reusable = new Stack<IntPtr>();
      reusable.Push((IntPtr) block);
    }
  }

  internal static unsafe void delete(void* memory) => free(memory);

  internal static unsafe void DeleteArray(uint memory) => free((void*) memory);

  internal static unsafe int memcpy_s(void* destination, uint destinationSize, void* source, uint count) => CopyMemory(destination, destinationSize, source, count, true);

  internal static unsafe int memmove_s(void* destination, uint destinationSize, void* source, uint count) => CopyMemory(destination, destinationSize, source, count, false);

  /// <summary>
  /// 0 on success, 22 (EINVAL) for a null pointer, 34 (ERANGE) when the count exceeds the
  /// destination; memcpy_s zeroes the destination on both errors.
  /// </summary>
  private static unsafe int CopyMemory(void* destination, uint destinationSize, void* source, uint count, bool zeroOnError)
  {
    if (count == 0U)
      return 0;
    if (destination == null)
      return 22;
    int error = source == null ? 22 : count > destinationSize ? 34 : 0;
    if (error == 0)
      Buffer.MemoryCopy(source, destination, destinationSize, count);
    else if (zeroOnError)
    {
      for (uint k = 0U; k < destinationSize; k++)
        ((byte*) destination)[k] = 0;
    }
    return error;
  }

  internal static unsafe void* _encode_pointer(void* pointer) => (void*) ((long) pointer ^ pointerCookie);

  internal static unsafe void* _decode_pointer(void* pointer) => _encode_pointer(pointer);

  /// <summary>
  /// The C runtime's exit work for a module that stays loaded: its streams are flushed.
  /// </summary>
  internal static void _cexit()
  {
    Console.Out.Flush();
    Console.Error.Flush();
  }

  internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> deleter, void* pointer) => deleter(pointer);

  internal static unsafe int InterlockedIncrement(int* value) => Interlocked.Increment(ref *value);

  internal static unsafe int InterlockedDecrement(int* value) => Interlocked.Decrement(ref *value);

  internal static void EnterCriticalSection(int section) => Monitor.Enter(CriticalSection(section));

  internal static void LeaveCriticalSection(int section) => Monitor.Exit(CriticalSection(section));

  private static object CriticalSection(int section)
  {
    lock (criticalSections)
    {
      if (!criticalSections.TryGetValue(section, out object monitor))
        criticalSections[section] = monitor = new object();
      return monitor;
    }
  }
}
