using System.Reflection;

namespace SOLNOTEC.License
{
  public static class SOLNOTECLicenseFiles
  {
    /// <summary>Name of the flag file that turns debug on for every driver.</summary>
    public const string debug2File = "SOLNOTEC.debug";

    private static string _ralvotecLogDir = "/user/Ralvotec/Log";

    public static string RalvotecLogDir { get => _ralvotecLogDir; set => _ralvotecLogDir = value; }

    /// <summary>The assembly's file version, empty when it has none.</summary>
    public static string driverVersion(Assembly assembly)
    {
      return assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? string.Empty;
    }
  }
}
