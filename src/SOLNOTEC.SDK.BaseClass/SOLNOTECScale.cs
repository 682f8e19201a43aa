using System;

namespace SOLNOTEC.BaseClass
{
  /// <summary>Maps a device's level range to 0..1.</summary>
  public class SOLNOTECScale
  {
    private int _deviceMin;
    private int _deviceMax;

    public int deviceMin { get => _deviceMin; set => _deviceMin = value; }
    public int deviceMax { get => _deviceMax; set => _deviceMax = value; }

    public double fromDevice(int value)
    {
      return (double)(value - deviceMin) / (deviceMax - deviceMin);
    }
    public int toDevice(double value)
    {
      return (int)Math.Round(deviceMin + value * (deviceMax - deviceMin));
    }
  }
}
