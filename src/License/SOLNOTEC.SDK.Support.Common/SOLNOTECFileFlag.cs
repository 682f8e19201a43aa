using System;
using System.IO;
using System.Threading;

namespace SOLNOTEC.Support
{
  /// <summary>A flag that is set while its file exists; checked about every second once started.</summary>
  public class SOLNOTECFileFlag : IDisposable
  {
    public Action<bool> onChanged;
    public Action<string, Exception> onException;

    private readonly string _path;
    private bool _isSet;
    private Timer _timer;

    public SOLNOTECFileFlag(string folder, string name)
    {
      _path = Path.Combine(folder, name);
    }

    public bool isSet { get => _isSet; private set => _isSet = value; }

    public void Start()
    {
      _timer = new Timer(_ => check(), null, 0, 1000);
    }
    public void Dispose()
    {
      _timer?.Dispose();
    }
    private void check()
    {
      try
      {
        var exists = File.Exists(_path);
        if (exists == isSet) return;
        isSet = exists;
        onChanged?.Invoke(exists);
      }
      catch (Exception ex) { onException?.Invoke($"SOLNOTECFileFlag.check() {_path}", ex); }
    }
  }
}
