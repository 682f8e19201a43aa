using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SOLNOTEC.Devices
{
  public class GoveeLight : SOLNOTECLightDevice
  {
    /// <summary>
    /// Both outgoing and reported colour temperatures are clamped to this range.
    /// </summary>
    public const int kelvinMin = 2000;
    public const int kelvinMax = 9000;

    private SOLNOTECGovee _owner;
    private string _deviceId;
    private string _sku;
    /// <summary>
    /// Owned by SOLNOTECGovee: raised on each status request and reset to zero on each reply.
    /// </summary>
    internal int missedPolls;
    /// <summary>
    /// Starts at full level, 1.0. It is only overwritten by non-zero levels, so turning the light
    /// off does not lose it.
    /// </summary>
    private double _lastBrightness = 1.0;
    internal GoveeLight(SOLNOTECGovee owner, string deviceId, string sku, string address)
    {
      Owner = owner;
      DeviceId = deviceId;
      Sku = sku ?? string.Empty;

      ID = deviceId;
      MAC = deviceId.ToUpperInvariant();
      Name = "Govee " + (Sku == string.Empty ? "Light" : Sku) + " " + Tail(deviceId);
      Address = address;
      Manufacturer = "Govee";
      Model = Sku == string.Empty ? "Light" : Sku;

      // Device brightness runs from 0 to 100, and IScale converts it to and from I.
      IScale.deviceMin = 0;
      IScale.deviceMax = 100;
      isDimmable = true;
      isCCT = true;
      isColor = true;
      cct = new SOLNOTECRange { min = kelvinMin, max = kelvinMax };
      // The default temperature applies until the device reports one.
      T = 4000;
      Mode = SOLNOTECLightMode.hsv; // Govee has no white channel - native mode is HSV
      isInitialized = true;
    }

    public SOLNOTECGovee Owner { get => _owner; private set => _owner = value; }
    public string DeviceId { get => _deviceId; private set => _deviceId = value; }
    public string Sku { get => _sku; private set => _sku = value; }
    /// <summary>Device id shortened to its last four characters (upper-cased, without colons), e.g. "2A3F" for "AA:BB:...:2A:3F".</summary>
    private static string Tail(string deviceId)
    {
      var t = (deviceId ?? string.Empty).Replace(":", string.Empty).ToUpperInvariant();
      return t.Length <= 4 ? t : t.Substring(t.Length - 4);
    }
    public override string ToString()
    {
      return string.Format("Govee: id={0}, name={1}, address={2}, {3}{4}, I={5}, Mode={6}, RGB=({7},{8},{9}) T={10}"
        , ID, Name, Address, isAvailable ? string.Empty : "offline, ", isOn ? "on" : "off", _lastBrightness, Mode, R, G, B, T);
    }
    /// <summary>Applies a device status/applied payload to the local state.</summary>
    internal void ApplyState(JObject data)
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.ApplyState() id={ID}");
      try
      {
        var b = data.Value<int?>(GoveeProtocol.brightnessField);
        // A reported brightness of 0 is ignored, so the remembered level survives a report from a
        // light that is off.
        if (b.HasValue && b.Value > 0)
          _lastBrightness = IScale.fromDevice(b.Value);

        var ct = data.Value<int?>(GoveeProtocol.kelvinField) ?? 0;
        var cl = data[GoveeProtocol.colorField] as JObject;
        // A non-zero temperature takes precedence over the colour object. For example, 12000 is
        // clamped to 9000 and 1500 to 2000.
        if (ct > 0)
          T = Math.Max(kelvinMin, Math.Min(kelvinMax, ct));
        else if (cl != null)
        {
          R = (short)(cl.Value<int?>(GoveeProtocol.redField) ?? 0);
          G = (short)(cl.Value<int?>(GoveeProtocol.greenField) ?? 0);
          B = (short)(cl.Value<int?>(GoveeProtocol.blueField) ?? 0);
          // An all-zero colour is not converted, so the previous H and S stay in place.
          if (R + G + B > 0) RGBtoHSV(this);
        }
        var onoff = data.Value<int?>(GoveeProtocol.onOffField);
        if (onoff.HasValue) isOn = onoff.Value != 0;

        I = isOn ? _lastBrightness : 0;
      }
      catch (Exception ex) { onException?.Invoke($"SOLNOTECGoveeLight.ApplyState() id={ID}", ex); }
    }
    public override void setOn()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setOn() id={ID}");
      isOn = true;
      I = _lastBrightness; // restore the last brightness
      SendCommand(GoveeProtocol.onOffCommand, new JObject { [GoveeProtocol.dataValueField] = 1 });
    }
    public override void setOff()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setOff() id={ID}");
      isOn = false;
      I = 0;
      SendCommand(GoveeProtocol.onOffCommand, new JObject { [GoveeProtocol.dataValueField] = 0 });
    }
    public void setToggle()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setToggle() id={ID}");
      if (isOn) setOff(); else setOn();
    }
    public override void setI()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setI() id={ID} I={I}");

      // A level that rounds to device brightness 0 turns the light off instead of sending
      // brightness 0.
      if (IScale.toDevice(I) <= 0) { setOff(); return; }
      _lastBrightness = I;
      EnsureOn();
      SendCommand(GoveeProtocol.brightnessCommand, new JObject { [GoveeProtocol.dataValueField] = DeviceBrightness() });
    }
    // Govee has no white channel - all setH/setS/setHSV/setRGB calls produce hsv mode
    public override void setH()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setH() id={ID}");
      sendHSV();
    }
    public override void setS()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setS() id={ID}");
      sendHSV();
    }
    public override void setHSV()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setHSV() id={ID}");
      sendHSV();
    }
    public override void setT()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setT() id={ID}");
      setKelvin();
    }
    public override void setTV()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setTV() id={ID}");
      setKelvin();
    }
    public override void setRGB()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setRGB() id={ID} RGB=({R},{G},{B})");
      var savedI = I; RGBtoHSV(this); I = savedI; // keep intensity
      sendHSV();
    }
    /// <summary>Send colour temperature or tint (setT/setTV both call this).</summary>
    private void setKelvin()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setKelvin() id={ID} T={T} I={I}");

      if (I > 0) { _lastBrightness = I; } // remember this level
      EnsureOn();
      int k = Math.Max(kelvinMin, Math.Min(kelvinMax, T));
      // The colour temperature goes with the colour command, with R/G/B zero.
      var color = new JObject
      {
        [GoveeProtocol.redField] = 0,
        [GoveeProtocol.greenField] = 0,
        [GoveeProtocol.blueField] = 0,
      };
      // The colour command is sent first and the brightness command after it.
      SendCommand(GoveeProtocol.colorCommand, new JObject
      {
        [GoveeProtocol.colorField] = color,
        [GoveeProtocol.kelvinField] = k
      });
      SendCommand(GoveeProtocol.brightnessCommand, new JObject { [GoveeProtocol.dataValueField] = DeviceBrightness() });
    }
    private void sendHSV()
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.setHSV() id={ID} H={H} S={S} I={I}");

      if (I > 0) _lastBrightness = I; // remember this level
      EnsureOn();

      double cI = I;
      I = 1;
      HSVtoRGB(this); // colour is computed at full intensity, brightness is sent separately; restore intensity afterwards
      I = cI;
      Mode = SOLNOTECLightMode.hsv;

      var color = new JObject
      {
        [GoveeProtocol.redField] = R,
        [GoveeProtocol.greenField] = G,
        [GoveeProtocol.blueField] = B,
      };
      SendCommand(GoveeProtocol.colorCommand, new JObject
      {
        [GoveeProtocol.colorField] = color,
        [GoveeProtocol.kelvinField] = 0 // 0 = colour mode (non-zero = CCT)
      });
      SendCommand(GoveeProtocol.brightnessCommand, new JObject { [GoveeProtocol.dataValueField] = DeviceBrightness() });
    }

    private void EnsureOn()
    {
      // This relies on the local isOn. If the device is off while isOn is true, no turn-on command
      // is sent.
      if (isOn) return;
      isOn = true;
      SendCommand(GoveeProtocol.onOffCommand, new JObject { [GoveeProtocol.dataValueField] = 1 });
    }

    /// <summary>Brightness expected by the device, clamped to 1..100.</summary>
    private int DeviceBrightness()
    {
      // For example, a level that converts to device brightness 0 is sent as 1, and anything above
      // 100 is sent as 100.
      return Math.Max(1, Math.Min(IScale.deviceMax, IScale.toDevice(_lastBrightness)));
    }

    private void SendCommand(string cmd, JObject data)
    {
      onConsole?.Invoke($"SOLNOTECGoveeLight.SendCommand() id={ID} {cmd}");
      // All commands go through the hub, which sends them to the light's current address on the
      // control port.
      Owner.SendLightControl(this, cmd, data);
    }
  }
}
