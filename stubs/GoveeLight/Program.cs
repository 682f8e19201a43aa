// Stand-in for Govee LAN lights, one for each address given (127.0.0.2 127.0.0.3 …), until stopped.
using System;
using System.Threading;
using Stubs.Govee;

foreach (var address in args)
  new GoveeLightStandIn(address) { onCommand = Console.WriteLine }.Start();
Console.WriteLine($"Govee stand-in lights at {string.Join(", ", args)}");
Thread.Sleep(Timeout.Infinite);
