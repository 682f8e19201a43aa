/*
 * Decides whether debug information is printed to the console. It is on from construction when
 * atStart is set, and otherwise follows two flag files in the log directory. Start reads the
 * driver version and begins watching both files. Any change reruns configure, which combines
 * atStart with both flags. When the combined state differs, configure prints a notice, starts the
 * logger if needed and raises onChanged.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
  public class SOLNOTECDebugSwitch : IDisposable
  {
    public Action<bool> onChanged;
    public Action<string, Exception> onException;
    public Action<string> onConsole;

    private SOLNOTECLogger _logger = new SOLNOTECLogger();
    private bool _isOn;
    private Assembly _driver;
    private string _module;
    private bool _atStart;
    private string _driverVersion = "0.0.0.0";
    private SOLNOTECFileFlag _debugFile;
    private SOLNOTECFileFlag _debug2File;

    public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
    {
      _driver = assembly;
      _module = module;
      _atStart = atStart;

      _isOn = atStart;
      // The logger starts in the constructor when atStart is set, so Log works before Start is
      // called.
      if (isOn)
        startLogger();
    }

    public SOLNOTECLogger Logger { get => _logger; private set => _logger = value; }
    public bool isOn { get => _isOn; private set => _isOn = value; }
    public string driverVersion { get => _driverVersion; private set => _driverVersion = value; }

    public void Dispose()
    {
      onConsole?.Invoke($"SOLNOTECDebugSwitch.Dispose()");
      _debugFile?.Dispose();
      _debug2File?.Dispose();
      Logger?.Stop();
    }
    public void Start()
    {
      var dn = _driver.GetName().Name;

      _driverVersion = SOLNOTECLicenseFiles.driverVersion(_driver);
      if (driverVersion == string.Empty) _driverVersion = "0.0.0.0";

      onConsole?.Invoke($"SOLNOTECDebugSwitch.OnLicensed() dn={dn}");

      if (_atStart) CrestronConsole.PrintLine(_module + " " + driverVersion + ": Printing debug information to console...");

      // One flag file is named after the driver assembly and the other has a shared name, so
      // either can switch debugging on.
      _debugFile = new SOLNOTECFileFlag(SOLNOTECLicenseFiles.RalvotecLogDir, dn);
      _debug2File = new SOLNOTECFileFlag(SOLNOTECLicenseFiles.RalvotecLogDir, SOLNOTECLicenseFiles.debug2File);

      foreach (var f in new SOLNOTECFileFlag[] { _debugFile, _debug2File })
      {
        f.onException = (m, ex) => fileSetException(m, ex);
        f.onChanged = (isSet) => flagFileChanged(isSet);
        f.Start();
      }
    }
    public void Log(string message) { Logger.Log(message); }
    private void configure() // either debug file set
    {
      onConsole?.Invoke($"SOLNOTECDebugSwitch.configure()");
      // atStart keeps debugging on whatever the flag files say.
      var isDebug = _atStart || ((_debugFile?.isSet ?? false) || (_debug2File?.isSet ?? false));
      if (isDebug == isOn) return;

      CrestronConsole.PrintLine(_module + " " + driverVersion + ": Printing debug information " + (isDebug ? "to console." : "only to log folder."));

      isOn = isDebug;

      if (isDebug) startLogger();

      onChanged?.Invoke(isDebug);
    }
    private void startLogger()
    {
      Logger.Start();
      // The handler is set only if none exists, so restarting the logger never replaces one that
      // is already attached.
      if (Logger.displayMessage == null) Logger.displayMessage = (m) => displayMessage(m);
    }
    private void fileSetException(string m, Exception ex)
    {
      onException?.Invoke(m, ex);
    }
    private void flagFileChanged(bool isSet)
    {
      configure();
    }
    private void displayMessage(string m)
    {
      CrestronConsole.PrintLine(_module + " " + m);
    }
  }
}
