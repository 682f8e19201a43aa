namespace SOLNOTEC.BaseClass
{
  public class SOLNOTECRange
  {
    private int _min;
    private int _max;

    public int min { get => _min; set => _min = value; }
    public int max { get => _max; set => _max = value; }
  }
}
