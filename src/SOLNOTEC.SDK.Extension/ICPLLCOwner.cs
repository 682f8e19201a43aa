namespace SOLNOTEC.SDK.Extension
{
  /// <summary>The driver that owns the lists; handed in by the caller.</summary>
  public interface ICPLLCOwner
  {
    CPLLCSDKSettings Settings { get; }
  }
}
