/*
 * Wraps a button-list device so its list is an interlock list, exposing that list's current value
 * and mode through casts of the inherited list.
 */
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {

        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
        {
            
        }

        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListInterlock::newList device={Device.Name}, item={item}, number={number}");
            // The cast in Current and setMode only works on lists built here.
            return new CPLLCSDKExtensionUIListInterlock(this.Owner, this.Settings.coverType, 100, item, number);
        }

        public string Current
        {
            get
            {
                // Missing or non-interlock lists yield an empty string, never null.
                return (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
            }
        }

        public void setMode(string mode)
        {
            // If the list isn't an interlock list, the mode change is skipped.
            onConsole?.Invoke("CPLLCSDKDeviceListInterlock::setMode SDKDevice=" + this.Device.Name + " mode=" + mode);
           (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
        
    }
}
