// Links the Govee lights at the addresses given (and any the multicast scan finds), sets them, and prints them.
using System;
using System.Threading;
using SOLNOTEC.Devices;

using (var govee = new SOLNOTECGovee { discoverySeconds = 2 })
{
  govee.onAdd = l => Console.WriteLine($"added: {l}");
  govee.onUpdate = l => Console.WriteLine($"updated: {l}");
  govee.onError = m => Console.WriteLine($"error: {m}");
  govee.onInvalidIP = () => Console.WriteLine("invalid IP address");
  govee.onException = (m, ex) => Console.WriteLine($"exception: {m} {ex.Message}");
  govee.Link(args);

  foreach (var l in govee.Lights)
  {
    l.setOn();
    l.H = 240; l.S = 1; l.I = 0.8;
    l.setHSV();
    l.T = 2700;
    l.setT();
  }
  govee.Refresh();
  Thread.Sleep(1000);
  foreach (var l in govee.Lights) Console.WriteLine($"light: {l}");
}
