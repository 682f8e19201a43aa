using System;
using System.IO;
using System.Threading;
using SOLNOTEC.License;
using Xunit;

namespace SOLNOTEC.SDK.Tests
{
  public class LicenseTests
  {
    [Fact]
    public void HomeVersion_IsUnknownUntilServerAnswers()
    {
      // With CRESTRON_SERVER unset the version is empty, and atLeast still reports true when its
      // third argument is true.
      Environment.SetEnvironmentVariable("CRESTRON_SERVER", null);
      Assert.Equal(string.Empty, SOLNOTECHomeVersion.version());
      Assert.True(SOLNOTECHomeVersion.atLeast(1, 1, true));

      // Only the bracketed part is kept, so "1.1.2361.00033" compares as major 1, minor 1.
      Environment.SetEnvironmentVariable("CRESTRON_SERVER", "Server: hResponder's version number [1.1.2361.00033]");
      Assert.Equal("1.1.2361.00033", SOLNOTECHomeVersion.version());
      Assert.True(SOLNOTECHomeVersion.atLeast(1, 1));
      Assert.True(SOLNOTECHomeVersion.atLeast(0, 9));
      Assert.False(SOLNOTECHomeVersion.atLeast(1, 2));
      Assert.False(SOLNOTECHomeVersion.atLeast(2, 0));
    }

    [Fact]
    public void DebugSwitch_FollowsFlagFile()
    {
      SOLNOTECLicenseFiles.RalvotecLogDir = Directory.CreateTempSubdirectory().FullName;
      var assembly = typeof(SOLNOTECDebugSwitch).Assembly;
      var changes = new System.Collections.Concurrent.ConcurrentQueue<bool>();
      using var debug = new SOLNOTECDebugSwitch(assembly, "TestModule", false) { onChanged = isOn => changes.Enqueue(isOn) };
      debug.Start();
      // Waiting first means a change can only come from the flag file below.
      Thread.Sleep(1500);
      Assert.False(debug.isOn);

      var flag = Path.Combine(SOLNOTECLicenseFiles.RalvotecLogDir, assembly.GetName().Name);
      File.WriteAllText(flag, string.Empty);
      Assert.True(SpinWait.SpinUntil(() => changes.Count == 1, 5000));
      Assert.True(debug.isOn);
      Assert.Equal(new[] { true }, changes);

      var output = new StringWriter();
      // Console.Out is restored in finally so later tests don't write into this buffer.
      var console = Console.Out;
      Console.SetOut(output);
      try { debug.Log("hello"); }
      finally { Console.SetOut(console); }
      Assert.Contains("TestModule hello", output.ToString());

      File.Delete(flag);
      Assert.True(SpinWait.SpinUntil(() => changes.Count == 2, 5000));
      Assert.False(debug.isOn);
      Assert.Equal(new[] { true, false }, changes);
    }
  }
}
