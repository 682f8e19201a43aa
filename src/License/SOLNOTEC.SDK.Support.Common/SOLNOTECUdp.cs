using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
  public class SOLNOTECUdp : IDisposable
  {
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    public Action<IPEndPoint, string> onDataString;

    private readonly string _address;
    private readonly int _port;
    private readonly bool _broadcast, _exclusive, _reuseAddress, _multicast;
    private bool _traceRx;
    private Socket _socket;

    public SOLNOTECUdp(string address, int port, bool broadcast, bool exclusive, bool reuseAddress, bool multicast)
    {
      _address = address;
      _port = port;
      _broadcast = broadcast;
      _exclusive = exclusive;
      _reuseAddress = reuseAddress;
      _multicast = multicast;
    }

    public bool traceRx { get => _traceRx; set => _traceRx = value; }
    public bool IsRunning { get => _socket != null; }

    public void Start()
    {
      onConsole?.Invoke($"SOLNOTECUdp.Start() {_address}:{_port}");
      try
      {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        _socket.EnableBroadcast = _broadcast;
        if (_exclusive) _socket.ExclusiveAddressUse = true;
        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, _reuseAddress);
        _socket.Bind(new IPEndPoint(IPAddress.Any, _port));
        if (_multicast) _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(_address)));
        new Thread(receive) { IsBackground = true, Name = $"SOLNOTECUdp-{_port}" }.Start(_socket);
      }
      catch (Exception ex)
      {
        Stop();
        onException?.Invoke($"SOLNOTECUdp.Start() {_address}:{_port}", ex);
      }
    }
    public void Send(string text, IPEndPoint to)
    {
      onConsole?.Invoke($"SOLNOTECUdp.Send() {to}");
      _socket?.SendTo(Encoding.UTF8.GetBytes(text), to);
    }
    public void Stop()
    {
      onConsole?.Invoke($"SOLNOTECUdp.Stop() {_address}:{_port}");
      var socket = _socket;
      _socket = null;
      socket?.Close();
    }
    public void Dispose()
    {
      Stop();
    }
    private void receive(object state)
    {
      var socket = (Socket)state;
      var buffer = new byte[65536];
      while (true)
      {
        try
        {
          EndPoint from = new IPEndPoint(IPAddress.Any, 0);
          var n = socket.ReceiveFrom(buffer, ref from);
          if (socket != _socket) return;
          var text = Encoding.UTF8.GetString(buffer, 0, n);
          if (traceRx) onConsole?.Invoke($"SOLNOTECUdp.receive() {from} {text}");
          onDataString?.Invoke((IPEndPoint)from, text);
        }
        catch (Exception ex)
        {
          if (socket != _socket) return;
          onException?.Invoke($"SOLNOTECUdp.receive() {_address}:{_port}", ex);
        }
      }
    }
  }
}
