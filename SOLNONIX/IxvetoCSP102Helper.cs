/*
 * Reads and writes an on/off AI noise-reduction setting on an Ixveto CSP-102 through RenviVio's
 * property calls. Each method picks the property name from the data flow, then picks how to
 * address the device from deviceMode. It sets RenviVio's jack-type fields before the property
 * call. Mode 0 addresses the device by USB id, mode 1 by a "Headset" jack type with no id, and any
 * other mode returns -9 without calling RenviVio.
 */
using System;
using static SOLNONIX.SolnoNix;
namespace SOLNONIX
{
    public class IxvetoCSP102Helper
    {
        public static int GetAINREnable(int deviceMode, CmDataFlow dataFlow, ref Boolean enable)
        {
            string strHIDOrHeadset = "";
            string strSettingVid = "";
            string strPropType = "";
            int hr = -99;
            int itemp = 0;

            // A data flow other than Render or Capture leaves the property name empty, and it is
            // still passed to RenviVio.
            if (dataFlow == CmDataFlow.CDF_Render)
            {
                strPropType = "AI_Playback_NR_Enable";
            }
            else if (dataFlow == CmDataFlow.CDF_Capture)
            {
                strPropType = "AI_NR_Enable";
            }

            if (deviceMode == 0)
            {
                strHIDOrHeadset = "Ixveto CSP-102";
                strSettingVid = "VID_0D8C&PID_024A";
                // These are static fields on RenviVio, so each call overwrites the jack
                // type for every later SDK call as well. Mode 0 clears it and targets the device
                // by USB id.
                RenviVio.strRenderJackType = "";
                RenviVio.strCaptureJackType = "";
            }
            else if (deviceMode == 1)
            {
                // Mode 1 passes no USB id, so the "Headset" jack type set below is what identifies
                // the device.
                strHIDOrHeadset = "Ixveto CSP-102";
                strSettingVid = "";
                RenviVio.strRenderJackType = "Headset";
                RenviVio.strCaptureJackType = "Headset";
            }
            else
            {
                return -9;
            }


            hr = RenviVio.GetProperty(strPropType, ref itemp, dataFlow, strHIDOrHeadset, strSettingVid);

            // enable is written only when GetProperty returns 0, and then only a value of exactly
            // 1 counts as on (2 reads as off). On any other result the caller's value is left as
            // it was and the code is returned.
            if (hr == 0)
            {
                if (itemp == 1)
                {
                    enable = true;
                }
                else
                {
                    enable = false;
                }
            }

            return hr;
        }
        public static int SetAINREnable(int deviceMode, CmDataFlow dataFlow, Boolean enable)
        {
            string strHIDOrHeadset = "";
            string strSettingVid = "";
            string strPropType = "";

            if (dataFlow == CmDataFlow.CDF_Render)
            {
                strPropType = "AI_Playback_NR_Enable";
            }
            else if (dataFlow == CmDataFlow.CDF_Capture)
            {
                strPropType = "AI_NR_Enable";
            }

            if (deviceMode == 0)
            {
                strHIDOrHeadset = "Ixveto CSP-102";
                strSettingVid = "VID_0D8C&PID_024A";
                RenviVio.strRenderJackType = "";
                RenviVio.strCaptureJackType = "";
            }
            else if (deviceMode == 1)
            {
                strHIDOrHeadset = "Ixveto CSP-102";
                strSettingVid = "";
                RenviVio.strRenderJackType = "Headset";
                RenviVio.strCaptureJackType = "Headset";
            }
            else
            {
                return -9;
            }

            // True is sent as 1 and false as 0, matching how GetAINREnable reads the value back.
            int itemp = enable ? 1 : 0;

            return RenviVio.SetProperty(strPropType, itemp, dataFlow, strHIDOrHeadset, strSettingVid);
        }
    }
}
