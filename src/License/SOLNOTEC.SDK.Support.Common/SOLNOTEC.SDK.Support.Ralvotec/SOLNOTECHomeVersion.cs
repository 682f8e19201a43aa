using System;
using Crestron.SimplSharp;
using System.Text.RegularExpressions;

namespace SOLNOTEC.License
{
  public static class SOLNOTECHomeVersion
  {
    public static Action<string> onConsole;
    public static Action<string, Exception> onException;

    /// <summary>
    /// All reads and retries are serialised, so concurrent callers never run the console query
    /// twice at once.
    /// </summary>
    static object syncroot = new object();
    static string _version = string.Empty; // Empty for unknown/unavailable/not yet read
    static int _major, _minor;
    static int _queryAttempts; // Limits later retries in case earlier attempts failed to retrieve the version

    /// <summary>
    /// Running firmware version as reported by the SERVER command, e.g. "1.1.2361.00033".
    /// Empty while unknown; read lazily and, when successful, cached for the life of the program.
    /// </summary>
    public static string version()
    {
      onConsole?.Invoke("SOLNOTECHomeVersion.version()");
      lock (syncroot)
      {
        loadVersion();
        return _version;
      }
    }
    /// <summary>
    /// True when the running firmware is the given major.minor release or later. Patch and the
    /// trailing build number are ignored.<br/>
    /// unknown is the result while the version cannot be read.
    /// </summary>
    public static bool atLeast(int major, int minor, bool unknown = false)
    {
      onConsole?.Invoke($"SOLNOTECHomeVersion.atLeast({major},{minor})");
      lock (syncroot)
      {
        loadVersion();
        // If all three attempts fail, this stays the answer for the life of the program.
        if (_version == string.Empty) return unknown; // version not yet read
        // Example: on firmware 1.1, atLeast(1,0) and atLeast(1,1) are true, while atLeast(1,2) and
        // atLeast(2,0) are false.
        return _major > major || (_major == major && _minor >= minor);
      }
    }
    static void loadVersion()
    {
      if (_version != string.Empty) return;
      // The console query is made at most three times in total.
      if (_queryAttempts >= 3) return;
      _queryAttempts++;
      onConsole?.Invoke($"SOLNOTECHomeVersion.loadVersion() attempt={_queryAttempts}");

      try
      {
        var response = string.Empty;
        // ok is only logged. Whether the response text parses decides the outcome.
        var ok = CrestronConsole.SendControlSystemCommand("SERVER", ref response);
        var m = parse(response);
        onConsole?.Invoke($"SOLNOTECHomeVersion.loadVersion() ok={ok} match={m.Success}");
        if (!m.Success) return;      // leave empty, to retry next time

        // Group 1 is the full version and groups 2 and 3 are major and minor: "1.1.2361.00033"
        // gives 1 and 1.
        _major = int.Parse(m.Groups[2].Value);
        _minor = int.Parse(m.Groups[3].Value);
        // _version is assigned last, so a failed int.Parse leaves it empty and the query is
        // retried.
        _version = m.Groups[1].Value;
      }
      catch (Exception ex) { onException?.Invoke("SOLNOTECHomeVersion.loadVersion()", ex); } // _version stays empty - query again later
    }
    /// <summary>
    /// Version is reported in two slightly different shapes - with or without the apostrophe
    /// in "hResponder's version number [1.1.2361.00033]".
    /// </summary>
    static Match parse(string response)
    {
      onConsole?.Invoke($"SOLNOTECHomeVersion.parse()");
      var m = Match.Empty;

      // The apostrophe form is tried first. When neither form matches, the last failed match is
      // returned.
      foreach (var prefix in new string[] { "hResponder's", "hResponders" })
      {
        m = Regex.Match(response ?? string.Empty, Regex.Escape(prefix) + @"\s+version number \[((\d+)\.(\d+)\.\d+\.\d+)\]");
        if (m.Success) break;
      }
      return m;
    }
  }
}
