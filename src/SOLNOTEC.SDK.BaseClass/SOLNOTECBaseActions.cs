using System;

namespace SOLNOTEC.BaseClass
{
  public abstract class SOLNOTECBaseActions : IDisposable
  {
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    public Action onBegin;
    public Action onEnd;
    public Action onInvalidIP;
    public Action<string> onError;
    public Action<SOLNOTECLightDevice> onAdd;
    public Action<SOLNOTECLightDevice> onUpdate;

    private int _pollingSeconds = 60;

    public int pollingSeconds { get => _pollingSeconds; set => _pollingSeconds = value; }

    public abstract void Dispose();
  }
}
