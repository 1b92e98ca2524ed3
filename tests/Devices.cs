using System;
using System.IO;
using Xunit;

// DriverInstance is one per process and CM_DEVICES is the process's: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Device files for the SDK stand-ins in stubs/: each test writes its own and points
    /// CM_DEVICES at it, so values set by an earlier test are gone.
    /// </summary>
    static class Devices
    {
        public const string Audio = @"
[audio]
GetDeviceFriendlyName=Speakers (Onboard Audio)
GetDataFlow=0
GetJackType=1
GetDeviceID=HDAUDIO\VEN_10EC\Render
AI_Playback_NR_Enable=0
[audio]
GetDeviceFriendlyName=Headset Earphone (Ixveto CSP-102)
GetDataFlow=0
GetJackType=13
GetDeviceID=HEADSET\VID_1111&PID_1111\Render
AI_Playback_NR_Enable=0
HeadTracking_OrientationYaw=0
[audio]
GetDeviceFriendlyName=Loopback (Ixveto CSP-102)
GetDataFlow=1
GetJackType=1
GetDeviceID=USB\VID_2222&PID_2222\Capture
[audio]
GetDeviceFriendlyName=Speakers (Ixveto CSP-102)
GetDataFlow=0
GetJackType=1
GetDeviceID=USB\VID_0D8C&PID_024A\Render
GetExtraInfo=USB audio
GetInstanceID=USB\VID_0D8C&PID_024A\6&1
GetSymbolicLink=\\?\USB#VID_0D8C&PID_024A#6&1
AI_Playback_NR_Enable=0
HeadTracking_OrientationYaw=180
HeadTracking_OrientationPitch=180
HeadTracking_OrientationRoll=180
HeadTracking_PositionRight=1000
HeadTracking_PositionFront=1000
HeadTracking_PositionTop=1000
Volume=0.5 1
VolumeRange=-96.0 0.0 0.5
[audio]
GetDeviceFriendlyName=Microphone (Ixveto CSP-102)
GetDataFlow=1
GetJackType=2
GetDeviceID=USB\VID_0D8C&PID_024A\Capture
AI_NR_Enable=0
";

        public const string Tracker = @"
[hid]
VendorID=0x0D8C
ProductID=0x024A
InputValueCapReportID=0x55
Report=55 00 00 00 41 F0 00 00 C1 20 00 00 40 A0 00 00
Report=55 00 00 00 C2 B4 00 00 41 70 00 00 00 00 00 00
Report=55 00
";

        public const string OtherHid = @"
[hid]
VendorID=0x0D8C
ProductID=0x024A
InputValueCapReportID=0x01
[hid]
VendorID=0x0D8D
ProductID=0x024A
InputValueCapReportID=0x55
[hid]
VendorID=0x0D8C
ProductID=0x024B
InputValueCapReportID=0x55
";

        /// <summary>Writes a new device file and points CM_DEVICES at it.</summary>
        public static string Use(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            Environment.SetEnvironmentVariable("CM_DEVICES", path);
            return path;
        }

        /// <summary>CM_DEVICES names a file that isn't there, so every rebuild fails.</summary>
        public static void UseMissing()
        {
            Environment.SetEnvironmentVariable("CM_DEVICES", Path.Combine(Path.GetTempPath(), "no-such-devices.txt"));
        }
    }
}
