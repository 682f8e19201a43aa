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
}
