using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
  public abstract class CPLLCSDKDeviceButtonList
  {
    public Action<string> onConsole;

    protected CPLLCSDKExtensionUIButtonList _list;
    private ICPLLCOwner _owner;
    private SOLNOTECListButtonsDevice _device;

    protected CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
    {
      Owner = owner;
      Device = device;
      _list = newList(item, number);
    }

    public ICPLLCOwner Owner { get => _owner; private set => _owner = value; }
    public SOLNOTECListButtonsDevice Device { get => _device; private set => _device = value; }
    public CPLLCSDKSettings Settings { get => Owner.Settings; }

    protected abstract CPLLCSDKExtensionUIButtonList newList(string item, int number);
  }
}
