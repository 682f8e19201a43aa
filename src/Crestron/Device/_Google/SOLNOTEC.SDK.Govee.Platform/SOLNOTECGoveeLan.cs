/*
 * Holds the protocol names and the message type shared by the Govee classes. GoveeMessage carries
 * one received datagram, with its sender endpoint and text, from the UDP callback to the queue
 * worker. GoveeProtocol holds the JSON names used to build outgoing commands and to read scan and
 * status replies.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;

namespace SOLNOTEC.Devices
{
  public class GoveeMessage
  {
    private IPEndPoint _from;
    private string _text;

    public GoveeMessage() { }
    public IPEndPoint From { get => _from; set => _from = value; }
    public string Text { get => _text; set => _text = value; }
  }

  /// <summary>Names of the Govee LAN protocol: commands and fields of { "msg": { "cmd": ..., "data": { ... } } }.</summary>
  public static class GoveeProtocol
  {
    public const string messageWrapper = "msg";
    public const string commandField = "cmd";
    public const string dataField = "data";
    public const string scanCommand = "scan";
    /// <summary>
    /// Used both as the command of outgoing status requests and as the command of status replies,
    /// which the hub passes to OnDeviceData.
    /// </summary>
    public const string statusCommand = "devStatus";
    public const string onOffCommand = "turn";
    public const string brightnessCommand = "brightness";
    public const string colorCommand = "colorwc";
    public const string scanAccountTopicField = "account_topic";
    public const string reservedScanTopic = "reserve";
    public const string deviceIdField = "device";
    public const string addressField = "ip";
    public const string skuField = "sku";
    public const string firmwareField = "wifiVersionSoft";
    public const string onOffField = "onOff";
    public const string brightnessField = "brightness";
    public const string colorField = "color";
    public const string redField = "r";
    public const string greenField = "g";
    public const string blueField = "b";
    /// <summary>
    /// A non-zero value selects white colour temperature. When it is zero, the r/g/b values in the
    /// colour object apply.
    /// </summary>
    public const string kelvinField = "colorTemInKelvin";
    public const string dataValueField = "value";
  }
}
