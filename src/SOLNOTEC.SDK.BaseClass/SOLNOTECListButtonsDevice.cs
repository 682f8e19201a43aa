namespace SOLNOTEC.BaseClass
{
  public class SOLNOTECListButtonsDevice
  {
    private string _name;

    public string Name { get => _name; set => _name = value; }
  }
}
