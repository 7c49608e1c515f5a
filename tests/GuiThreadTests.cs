/*
 * Checks the GUI-thread dispatcher that lets any thread hand work to the one thread pumping
 * messages. Initialize registers a single shared instance, and later calls keep it. SyncExecute
 * from a worker blocks that worker until the item has run on the GUI thread. AsyncExecute only
 * queues the item, so it runs on a later RunMessageLoop pass. Work can be passed as a delegate or
 * as a native worker pointer, and a null worker is allowed.
 */
using Dorlalix.P5.Adhoc.Ui;
using System.Threading;
using Xunit;
using static Module1;

/// <summary>
/// Each test's own thread is its GUI thread: it makes the P5AdhocGuiThread and runs the loop.
/// </summary>
public unsafe class GuiThreadTests
{
  [Fact]
  public void InitializeKeepsTheFirstInstance()
  {
    // A second Initialize must not replace the instance that GetInstance and INST already hand
    // out.
    P5AdhocGuiThread.Initialize();
    IAdhocGuiThread first = AdhocGuiThread.GetInstance();
    P5AdhocGuiThread.Initialize();
    Assert.IsType<P5AdhocGuiThread>(first);
    Assert.Same(first, AdhocGuiThread.GetInstance());
    Assert.Same(P5AdhocGuiThread.INST, first);
  }

  [Fact]
  public void SyncExecuteFromAnotherThreadRunsOnTheGuiThreadBeforeItReturns()
  {
    // The dispatcher is built on the test thread, so this thread is the one whose loop runs queued
    // items.
    P5AdhocGuiThread gui = new P5AdhocGuiThread();
    int ranOn = 0, seenOnReturn = -1;
    Thread worker = new Thread(() =>
    {
      gui.SyncExecute(() => ranOn = Thread.CurrentThread.ManagedThreadId);
      seenOnReturn = ranOn;
    });
    worker.Start();
    // Messages are pumped here until the worker ends, so ranOn can only match this thread's id if
    // the item ran inside this loop.
    RunMessageLoop(() => !worker.IsAlive);
    Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
    // seenOnReturn equal to ranOn shows SyncExecute returned only after the item had run.
    Assert.Equal(ranOn, seenOnReturn);
  }

  [Fact]
  public void AsyncExecuteRunsOnceWhenTheLoopRuns()
  {
    P5AdhocGuiThread gui = new P5AdhocGuiThread();
    int runs = 0;
    gui.AsyncExecute(() => runs++);
    Assert.Equal(0, runs);
    RunMessageLoop();
    // The second pass runs nothing, so a queued item runs once and is then dropped.
    RunMessageLoop();
    Assert.Equal(1, runs);
  }

  [Fact]
  public void AThrowingWorkItemStillFreesItsHolder()
  {
    P5AdhocGuiThread gui = new P5AdhocGuiThread();
    // The 8-byte block is taken and freed so the allocator has it free; getting the same address
    // back after the throw shows the holder that SyncExecute allocated was freed even though its
    // item threw.
    void* holder = @new(8U);
    delete(holder);
    Assert.Throws<System.InvalidOperationException>(() => gui.SyncExecute(() => throw new System.InvalidOperationException()));
    Assert.True(holder == @new(8U));
  }

  [Fact]
  public void WorkersMadeByAvlRunAndANullWorkerIsAccepted()
  {
    P5AdhocGuiThread gui = new P5AdhocGuiThread();
    int runs = 0;
    gui.SyncExecute((GuiThreadWorker*) ConstructWorkItemHolder(Native.New<GuiThreadWorkItemHolder>(), () => runs++));
    Assert.Equal(1, runs);
    gui.AsyncExecute((GuiThreadWorker*) ConstructWorkItemHolder(Native.New<GuiThreadWorkItemHolder>(), () => runs++));
    Assert.Equal(1, runs);
    RunMessageLoop();
    Assert.Equal(2, runs);
    // A null worker runs nothing and does not throw.
    gui.SyncExecute((GuiThreadWorker*) null);
    Assert.Equal(2, runs);
  }
}
