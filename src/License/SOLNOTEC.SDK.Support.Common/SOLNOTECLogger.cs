using System;

namespace SOLNOTEC.Support
{
  public class SOLNOTECLogger
  {
    public Action<string> displayMessage;

    private bool _isStarted;

    public void Start()
    {
      _isStarted = true;
    }
    public void Stop()
    {
      _isStarted = false;
    }
    public void Log(string message)
    {
      if (_isStarted) displayMessage?.Invoke(message);
    }
  }
}
