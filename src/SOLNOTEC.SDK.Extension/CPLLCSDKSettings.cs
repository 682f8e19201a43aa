namespace SOLNOTEC.SDK.Extension
{
  public class CPLLCSDKSettings
  {
    private string _coverType = string.Empty;

    public string coverType { get => _coverType; set => _coverType = value; }
  }
}
