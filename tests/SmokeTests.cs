using b;
using Xunit;

public class SmokeTests
{
  [Fact]
  public void Starts()
  {
    Assert.Equal(Progress.State.Completed, Module1.nativeState);
  }
}
