using System;
using System.Threading;

namespace SOLNOTEC.Support
{
  public class SOLNOTECPolling : IDisposable
  {
    public Action<string> onConsole;
    public Action onTimedout;

    private Timer _timer;

    public void Start(int seconds)
    {
      onConsole?.Invoke($"SOLNOTECPolling.Start({seconds})");
      _timer?.Dispose();
      _timer = new Timer(_ => onTimedout?.Invoke(), null, seconds * 1000, seconds * 1000);
    }
    public void PollNow()
    {
      onConsole?.Invoke($"SOLNOTECPolling.PollNow()");
      onTimedout?.Invoke();
    }
    public void Dispose()
    {
      onConsole?.Invoke($"SOLNOTECPolling.Dispose()");
      _timer?.Dispose();
      _timer = null;
    }
  }
}
