// Stand-in for one Govee LAN light: answers scans on port 4001 (the multicast group and its own address),
// keeps the state that turn, brightness and colorwc set on port 4003, and answers devStatus from it.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Govee
{
  public class GoveeLightStandIn : IDisposable
  {
    public const string multicastGroup = "239.255.255.250";
    public const int scanPort = 4001, replyPort = 4002, controlPort = 4003;

    public Action<string> onCommand;
    public int onOff, brightness = 100, r = 255, g = 255, b = 255, kelvin;

    private readonly IPAddress _address;
    private UdpClient _group, _scan, _control;

    public GoveeLightStandIn(string address)
    {
      _address = IPAddress.Parse(address);
    }

    public string Device { get => "AA:BB:CC:DD:" + string.Join(":", _address.GetAddressBytes().Select(x => x.ToString("X2"))); }

    public void Start()
    {
      _group = new UdpClient();
      _group.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
      _group.Client.Bind(new IPEndPoint(IPAddress.Parse(multicastGroup), scanPort));
      _group.JoinMulticastGroup(IPAddress.Parse(multicastGroup));
      _scan = new UdpClient(new IPEndPoint(_address, scanPort));
      _control = new UdpClient(new IPEndPoint(_address, controlPort));
      foreach (var c in new[] { _group, _scan, _control }) new Thread(() => listen(c)) { IsBackground = true }.Start();
    }
    public void Stop()
    {
      foreach (var c in new[] { _group, _scan, _control }) c?.Close();
    }
    public void Dispose()
    {
      Stop();
    }
    private void listen(UdpClient c)
    {
      try
      {
        while (true)
        {
          IPEndPoint from = null;
          var text = Encoding.UTF8.GetString(c.Receive(ref from));
          try { lock (this) handle(c, from, JObject.Parse(text)["msg"] as JObject); }
          catch (JsonException) { } // not a Govee message, or the socket is closing
        }
      }
      catch (ObjectDisposedException) { }
      catch (SocketException) { }
    }
    private void handle(UdpClient c, IPEndPoint from, JObject msg)
    {
      var cmd = (string)msg?["cmd"];
      var data = msg?["data"] as JObject ?? new JObject();
      onCommand?.Invoke($"{_address} got {cmd} {data.ToString(Formatting.None)}");
      if (cmd == "scan" && c != _control)
        reply(_scan, from, cmd, new JObject { ["ip"] = _address.ToString(), ["device"] = Device, ["sku"] = "H6008", ["wifiVersionSoft"] = "1.02.03" });
      else if (c != _control) return;
      else if (cmd == "devStatus")
        reply(_control, from, cmd, new JObject { ["onOff"] = onOff, ["brightness"] = brightness, ["color"] = new JObject { ["r"] = r, ["g"] = g, ["b"] = b }, ["colorTemInKelvin"] = kelvin });
      else if (cmd == "turn") onOff = (int)data["value"];
      else if (cmd == "brightness") brightness = (int)data["value"];
      else if (cmd == "colorwc")
      {
        r = (int)data["color"]["r"];
        g = (int)data["color"]["g"];
        b = (int)data["color"]["b"];
        kelvin = (int?)data["colorTemInKelvin"] ?? 0;
      }
    }
    private static void reply(UdpClient c, IPEndPoint from, string cmd, JObject data)
    {
      var text = new JObject { ["msg"] = new JObject { ["cmd"] = cmd, ["data"] = data } }.ToString(Formatting.None);
      c.Send(Encoding.UTF8.GetBytes(text), new IPEndPoint(from.Address, replyPort));
    }
  }
}
