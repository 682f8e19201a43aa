using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Stubs.Govee;
using Xunit;

namespace SOLNOTEC.SDK.Tests
{
  // Every test here scans: run them through stubs/lan.sh, so that no scan leaves this machine.
  public class GoveeTests : IDisposable
  {
    private readonly SOLNOTECGovee hub = new SOLNOTECGovee { discoverySeconds = 1 };
    private readonly ConcurrentQueue<string> errors = new ConcurrentQueue<string>();

    public GoveeTests()
    {
      var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
      Assert.True(!up.Any(), "Run the tests through stubs/lan.sh: interfaces up besides loopback: " + string.Join(", ", up.Select(n => n.Name)));
      hub.onError = m => errors.Enqueue(m);
    }

    public void Dispose()
    {
      hub.Dispose();
    }

    private static GoveeLightStandIn StartLight(string address)
    {
      var light = new GoveeLightStandIn(address);
      light.Start();
      return light;
    }

    private static void Until(Func<bool> condition)
    {
      Assert.True(SpinWait.SpinUntil(condition, 5000));
    }

    [Fact]
    public void Link_FindsLightsByGroupAndAddress()
    {
      using var blue = new GoveeLightStandIn("127.0.0.2") { onOff = 1, brightness = 50, r = 0, g = 0, b = 255 };
      using var white = new GoveeLightStandIn("127.0.0.3") { kelvin = 3000 };
      blue.Start();
      white.Start();
      var invalid = 0;
      var added = new ConcurrentQueue<SOLNOTECLightDevice>();
      hub.onInvalidIP = () => invalid++;
      hub.onAdd = l => added.Enqueue(l);

      hub.Link(new[] { "127.0.0.3", "not-an-ip" });

      Assert.Equal(1, invalid);
      Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, added.Select(l => l.Address).OrderBy(a => a));
      var b = added.Single(l => l.Address == "127.0.0.2");
      Assert.Equal(blue.Device, b.ID);
      Assert.True(b.isOn);
      Assert.Equal(0.5, b.I, 3);
      Assert.Equal(240, b.H, 3);
      Assert.Equal(1, b.S, 3);
      var w = added.Single(l => l.Address == "127.0.0.3");
      Assert.False(w.isOn);
      Assert.Equal(0, w.I);
      Assert.Equal(3000, w.T);
      Assert.Empty(errors);
    }

    [Fact]
    public void Link_ReportsNoLights()
    {
      hub.Link(new[] { "127.0.0.4" });

      Assert.Single(errors);
      Assert.Empty(hub.Lights);
    }

    [Fact]
    public void Link_ReportsPortInUse()
    {
      using var taken = new UdpClient(new IPEndPoint(IPAddress.Any, SOLNOTECGovee.replyPort));

      hub.Link();

      Assert.False(hub.isListening);
      Assert.Contains(errors, m => m.Contains(SOLNOTECGovee.replyPort.ToString()));
    }

    [Fact]
    public void Light_CommandsReachTheLight()
    {
      using var s = StartLight("127.0.0.2");
      hub.Link();
      var l = hub.Lights.Single();

      l.setOn();
      Until(() => s.onOff == 1);
      l.H = 120; l.S = 1; l.I = 0.4;
      l.setHSV();
      Until(() => (s.r, s.g, s.b, s.kelvin, s.brightness) == (0, 255, 0, 0, 40));
      l.R = 255; l.G = 0; l.B = 0;
      l.setRGB();
      Until(() => (s.r, s.g, s.b) == (255, 0, 0));
      l.T = 3000;
      l.setT();
      Until(() => (s.r, s.g, s.b, s.kelvin) == (0, 0, 0, 3000));
      l.I = 0;
      l.setI();
      Until(() => s.onOff == 0);
      l.setToggle();
      Until(() => s.onOff == 1);
      hub.Command("127.0.0.2", "{\"msg\":{\"cmd\":\"brightness\",\"data\":{\"value\":7}}}");
      Until(() => s.brightness == 7);
    }

    [Fact]
    public void Refresh_MarksSilentLightOffline()
    {
      using var s = StartLight("127.0.0.2");
      var updates = new ConcurrentQueue<bool>();
      hub.missedPolls = 2;
      hub.onUpdate = l => updates.Enqueue(l.isAvailable);
      hub.Link();
      var l = hub.Lights.Single();

      s.Stop();
      for (var i = 0; i < hub.missedPolls; i++) hub.Refresh();
      Assert.True(l.isAvailable);
      hub.Refresh();
      Assert.False(l.isAvailable);
      Assert.Equal(new[] { false }, updates);

      s.Start();
      hub.Refresh();
      Until(() => l.isAvailable && updates.Last());
    }
  }
}
