using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using Xunit;

namespace SOLNOTEC.SDK.Tests
{
  public class DeviceListTests
  {
    private class Owner : ICPLLCOwner
    {
      public CPLLCSDKSettings Settings { get; } = new CPLLCSDKSettings { coverType = "Blind" };
    }

    [Fact]
    public void ListInterlock_SelectsMode()
    {
      var list = new CPLLCSDKDeviceListInterlock(new Owner(), new SOLNOTECListButtonsDevice { Name = "Fan" }, "Mode");
      Assert.Equal(string.Empty, list.Current);
      list.setMode("Cool");
      Assert.Equal("Cool", list.Current);
    }
  }
}
