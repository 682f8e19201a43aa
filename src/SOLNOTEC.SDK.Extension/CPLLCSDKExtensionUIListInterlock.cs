namespace SOLNOTEC.SDK.Extension
{
  /// <summary>A button list of which one button, the current mode, is selected at a time.</summary>
  public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
  {
    private string _current = string.Empty;

    public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int firstId, string item, int number) : base(owner, coverType, firstId, item, number) { }

    public string Current { get => _current; private set => _current = value; }

    public void setMode(string mode)
    {
      Current = mode;
    }
  }
}
