namespace SOLNOTEC.SDK.Extension
{
  public class CPLLCSDKExtensionUIButtonList
  {
    protected readonly ICPLLCOwner _owner;
    protected readonly string _coverType;
    protected readonly int _firstId;
    protected readonly string _item;
    protected readonly int _number;

    public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int firstId, string item, int number)
    {
      _owner = owner;
      _coverType = coverType;
      _firstId = firstId;
      _item = item;
      _number = number;
    }
  }
}
