/*
 * Discovers Govee lights on the local network over UDP, tracks whether each one is reachable, and
 * relays their state changes and control messages. Link opens a multicast listener on the reply
 * port and sends a scan to the multicast group and to any configured addresses. It then waits for
 * replies, asks each light found for its status, announces the lights and starts the poller.
 * Incoming datagrams are queued and handled on the queue worker thread: scan replies create or
 * relocate lights, and status replies mark them available and update their state. The lights list
 * and unicast targets are shared by the caller, the poller and the queue worker, so they are only
 * touched under syncRoot.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace SOLNOTEC.Devices
{
  public class SOLNOTECGovee : SOLNOTECBaseActions
  {
    public const string multicastGroup = "239.255.255.250";
    public const int scanPort = 4001;
    public const int replyPort = 4002; // The port the hub listens on for device responses.
    public const int controlPort = 4003;

    private SOLNOTECUdp udp;
    private readonly object syncRoot = new object();
    private readonly List<GoveeLight> lights = new List<GoveeLight>();

    private int _discoverySeconds = 3;
    /// <summary>
    /// How many status requests a light may leave unanswered before pollTimedout reports it
    /// offline. RequestStatus raises each light's count by one, and any status reply from that
    /// light resets it to zero.
    /// </summary>
    private int _missedPolls = 3;
    /// <summary>
    /// Replaced as a whole by Link under the lock. SendScan works on a copy, so the two never share
    /// a list being changed.
    /// </summary>
    private List<string> unicastTargets = new List<string>();
    private readonly SOLNOTECPolling poller = new SOLNOTECPolling();
    private PCQueue<GoveeMessage> queue;
    /// <summary>
    /// Stays false until the first Link has announced its initial list of lights. Until then, newly
    /// found lights are not announced one by one and status replies raise no updates, so each light
    /// is added exactly once.
    /// </summary>
    private bool onlineListingSent;

    /// <summary>
    /// Returns a snapshot copy, so callers can iterate without holding the lock while the queue
    /// worker adds lights.
    /// </summary>
    public List<GoveeLight> Lights { get { lock (syncRoot) { return lights.ToList(); } } }
    public int discoverySeconds { get => _discoverySeconds; set => _discoverySeconds = value; }
    public int missedPolls { get => _missedPolls; set => _missedPolls = value; }
    public bool isListening { get { return udp != null && udp.IsRunning; } }

    public SOLNOTECGovee()
    {
      // Each poll timeout triggers a rescan and a status round in pollTimedout.
      poller.onTimedout = () => pollTimedout();
    }

    public override void Dispose()
    {
      onConsole?.Invoke($"SOLNOTECGovee.Dispose()");
      try
      {
        poller.Dispose();
        CloseListening();
      }
      catch (Exception ex)
      {
        onException?.Invoke($"SOLNOTECGovee.Dispose()", ex);
      }
    }
    public void setConsole(Action<string> console)
    {
      onConsole = console;
      onConsole?.Invoke($"SOLNOTECGovee.setConsole()");
      poller.onConsole = console;
      if (udp != null) udp.onConsole = console;

      lock (syncRoot)
        foreach (var l in lights)
          l.onConsole = console;
    }
    public void Link(IEnumerable<string> addresses = null)
    {
      onConsole?.Invoke($"SOLNOTECGovee.Link()");
      try
      {
        onBegin?.Invoke();

        var ips = (addresses ?? new string[0]).Select(a => a.Trim()).Where(a => a != string.Empty).Distinct().ToList();
        foreach (var bad in ips.Where(a => !IpAddr(a)))
        {
          onConsole?.Invoke($"SOLNOTECGovee.Link() invalid IP address [{bad}]");
          onInvalidIP?.Invoke();
        }
        lock (syncRoot) unicastTargets = ips.Where(a => IpAddr(a)).ToList();

        // If the port cannot be opened, no scan is sent and no polling starts; onEnd still runs
        // from the finally block.
        if (!OpenListening()) return;

        SendScan();
        // Blocks the calling thread for at least one second, plus one more second after the status
        // round.
        Thread.Sleep(Math.Max(1, discoverySeconds) * 1000);  // wait for replies
        foreach (var l in Lights) RequestStatus(l);          // ask whatever replied so far
        Thread.Sleep(1000);

        List<GoveeLight> existing;
        lock (syncRoot)                                      // existing lights update, new ones announce
        {
          // Only the first Link announces the lights found so far through onAdd. After that,
          // OnDeviceFound announces new lights itself, so later calls announce nothing here.
          existing = onlineListingSent ? new List<GoveeLight>() : lights.ToList();
          onlineListingSent = true;
        }
        foreach (var l in existing) SendLightInfo(l);

        if (Lights.Count == 0) onError?.Invoke("Govee auto-discovery found no lights. Auto-discovery is blocked on many networks - add the lights by their IP address instead (see the setup guide and the AddressCSV parameter)");
        // The poll interval never drops below 30 seconds: a pollingSeconds of 10 gives 30.
        poller.Start(Math.Max(30, pollingSeconds));
      }
      catch (Exception ex)
      {
        onException?.Invoke($"SOLNOTECGovee.Link()", ex);
      }
      finally
      {
        onEnd?.Invoke();
      }
    }
    private bool OpenListening()
    {
      onConsole?.Invoke($"SOLNOTECGovee.OpenListening()");
      // Reuses a listener that is already running. Otherwise it clears any half-open one and
      // builds a new queue and socket.
      if (isListening) return true;
      CloseListening();
      queue = new PCQueue<GoveeMessage>(nameof(SOLNOTECGovee) + "-" + replyPort, ThreadPriority.Normal, 100);
      // The queue exists before the socket starts, so early datagrams are not dropped by the
      // null-conditional enqueue.
      queue.onDequeued = HandleMessage;
      udp = new SOLNOTECUdp(multicastGroup, replyPort, false, false, true, true);
      udp.onConsole = onConsole;
      udp.onException = onException;
      udp.traceRx = false;
      // The receive callback only enqueues. JSON parsing and light updates run on the queue worker
      // thread.
      udp.onDataString = (ep, msg) => queue?.TryEnqueue(new GoveeMessage { From = ep, Text = msg });
      udp.Start();
      if (isListening) return true;
      onError?.Invoke($"Govee could not listen on UDP port {replyPort} - another Govee or LAN control application may already have it open");
      return false;
    }
    private void CloseListening()
    {
      onConsole?.Invoke($"SOLNOTECGovee.CloseListening()");
      var u = udp;
      // udp is cleared before the socket is stopped, so isListening turns false at once and
      // SendUdp stops using the old socket.
      udp = null;
      if (u != null)
      {
        u.onDataString = null;
        u.Stop();
        u.Dispose();
      }
      queue?.Dispose();
      queue = null;
    }
    public void Refresh()
    {
      onConsole?.Invoke($"SOLNOTECGovee.Refresh()");
      poller.PollNow();
    }
    public void Command(string address, string json)
    {
      onConsole?.Invoke($"SOLNOTECGovee.Command() {address} {json}");
      // An unparsable address is ignored without any report.
      if (!IPAddress.TryParse(address, out IPAddress ip)) return;
      // The port is chosen by a case-sensitive substring test. JSON containing the text "status"
      // anywhere goes to the scan port, and everything else goes to the control port.
      SendUdp(json, new IPEndPoint(ip, json.Contains("status") ? scanPort : controlPort));
    }

    // One missed poll interval - re-query everything, mark silent lights offline
    private void pollTimedout()
    {
      onConsole?.Invoke($"SOLNOTECGovee.pollTimedout()");

      try
      {
        SendScan();
        foreach (var l in Lights)
        {
          // A light is reported offline only once, when it changes from available. Link's status
          // request sets the count to 1, so with missedPolls at 3 the light goes offline on the
          // third timeout without a reply.
          if (l.missedPolls >= missedPolls && l.isAvailable)
          {
            l.isAvailable = false;
            SendLightState(l);
          }
          // Status is still requested from offline lights, so one that answers again becomes
          // available in OnDeviceData.
          RequestStatus(l);
        }
      }
      catch (Exception ex) { onException?.Invoke($"SOLNOTECGovee.pollTimedout()", ex); }
    }
    internal void SendLightInfo(GoveeLight l)
    {
      onConsole?.Invoke($"SOLNOTECGovee.SendLightInfo({l})");
      onAdd?.Invoke(l);
    }
    internal void SendLightState(GoveeLight l)
    {
      onConsole?.Invoke($"SOLNOTECGovee.SendLightState({l})");
      onUpdate?.Invoke(l);
    }
    internal void SendLightControl(GoveeLight l, string cmd, JObject data)
    {
      // Uses the light's current Address, which OnDeviceFound updates when a scan reply shows the
      // light has moved.
      if (!IPAddress.TryParse(l.Address, out IPAddress ip))
      {
        onConsole?.Invoke($"SOLNOTECGovee.SendLightControl({l.ID}) invalid IP address");
        return;
      }
      SendUdp(msg(cmd, data), new IPEndPoint(ip, controlPort));
    }
    private static bool IpAddr(string s) { return IPAddress.TryParse(s, out _); }
    private static string msg(string cmd, JObject data) // { "msg": { "cmd": string, "data": JObject } }
    {
      return new JObject { [GoveeProtocol.messageWrapper] = new JObject { [GoveeProtocol.commandField] = cmd, [GoveeProtocol.dataField] = data } }.ToString(Formatting.None);
    }
    private void SendScan()
    {
      onConsole?.Invoke($"SOLNOTECGovee.SendScan()");
      var scan = msg(GoveeProtocol.scanCommand, new JObject { [GoveeProtocol.scanAccountTopicField] = GoveeProtocol.reservedScanTopic });
      List<string> targets;
      lock (syncRoot) targets = unicastTargets.ToList();
      // The scan goes to the multicast group first and then to each configured address. Lights
      // that multicast cannot reach can still answer.
      SendUdp(scan, new IPEndPoint(IPAddress.Parse(multicastGroup), scanPort));

      foreach (var t in targets)
        SendUdp(scan, new IPEndPoint(IPAddress.Parse(t), scanPort));
    }
    private void RequestStatus(GoveeLight l)
    {
      onConsole?.Invoke($"SOLNOTECGovee.RequestStatus({l.ID})");
      // The count is raised before sending, so a send that fails still counts as a missed poll.
      l.missedPolls++;
      SendLightControl(l, GoveeProtocol.statusCommand, new JObject());
    }
    /// <summary>
    /// Send errors are reported rather than thrown, so one failed target does not stop the loops in
    /// SendScan or pollTimedout. Once CloseListening has cleared udp, this does nothing.
    /// </summary>
    private void SendUdp(string json, IPEndPoint to)
    {
      onConsole?.Invoke($"SOLNOTECGovee.SendUdp({to},{json})");

      try
      {
        udp?.Send(json, to);
      }
      catch (Exception ex)
      {
        onException?.Invoke($"SOLNOTECGovee.SendUdp({to})", ex);
      }
    }

    // Called on the queue worker thread
    private void HandleMessage(GoveeMessage m)
    {
      onConsole?.Invoke($"SOLNOTECGovee.HandleMessage() ep={m.From} msg={m.Text}");
      try
      {
        var root = JObject.Parse(m.Text);
        var inner = root[GoveeProtocol.messageWrapper] as JObject;

        // Messages with no "msg" object, no data object or an unknown command are ignored.
        // Malformed JSON is caught below and reported.
        if (inner != null)
        {
          var cmd = inner.Value<string>(GoveeProtocol.commandField) ?? string.Empty;
          var jData = inner[GoveeProtocol.dataField] as JObject;
          if (jData != null) switch (cmd)
            {
              case GoveeProtocol.scanCommand: OnDeviceFound(jData, m.From); break;    // scan reply
              case GoveeProtocol.statusCommand: OnDeviceData(jData, m.From); break;   // status / applied
            }
        }
      }
      catch (Exception ex) { onException?.Invoke($"SOLNOTECGovee.HandleMessage()", ex); }
    }

    private void OnDeviceFound(JObject data, IPEndPoint from)
    {
      var id = data.Value<string>(GoveeProtocol.deviceIdField) ?? string.Empty;
      // The address comes from the payload's "ip" field and falls back to the sender's address.
      var addr = data.Value<string>(GoveeProtocol.addressField) ?? from?.Address.ToString() ?? string.Empty;
      var sku = data.Value<string>(GoveeProtocol.skuField) ?? string.Empty;
      var fw = data.Value<string>(GoveeProtocol.firmwareField) ?? string.Empty;
      onConsole?.Invoke($"SOLNOTECGovee.OnDeviceFound() id={id} {sku} {addr}");
      // Replies without a device id are dropped, because lights are matched by id.
      if (id == string.Empty) return;

      var isNew = false;
      var moved = false;
      GoveeLight l;
      lock (syncRoot)
      {
        l = lights.FirstOrDefault(x => x.ID == id);
        if (l == null)
        {
          l = new GoveeLight(this, id, sku, addr) { onConsole = onConsole, onException = onException };
          lights.Add(l);
          // Before the initial listing has been sent, a new light is not announced here, because
          // Link's listing will include it.
          isNew = onlineListingSent;
        }
        else if (l.Address != addr) { l.Address = addr; moved = true; }
      }

      if (fw != string.Empty) l.FirmwareVersion = fw;

      // A new light is announced and then polled. A known light at a new address is only polled
      // again.
      if (isNew) { SendLightInfo(l); RequestStatus(l); }
      else if (moved) RequestStatus(l);
    }
    private void OnDeviceData(JObject data, IPEndPoint from)
    {
      var addr = from?.Address.ToString() ?? string.Empty;
      onConsole?.Invoke($"SOLNOTECGovee.OnDeviceData() addr={addr}");

      GoveeLight l;
      // Status replies are matched by sender address, not device id. A light whose address has
      // changed is not matched until a scan reply updates its Address.
      lock (syncRoot) l = lights.FirstOrDefault(x => x.Address == addr);
      if (l == null) return; // reply from an IP we never discovered

      l.missedPolls = 0;
      l.isAvailable = true;
      l.ApplyState(data);
      // State updates are raised only after the initial listing, so nothing is updated before it
      // has been added.
      if (onlineListingSent) SendLightState(l);
    }
  }
}
