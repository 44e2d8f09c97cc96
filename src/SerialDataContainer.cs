/*
 * Holds the device's settings as global static state. ParseSettings fills three leading values and
 * four packed bytes from the string the device sends. The getters decode single flags and small
 * numbers from those packed bytes. CalculateSum goes the other way: it rebuilds the packed bytes
 * from the per-setting fields and adds everything into SUM. ParseVersionAndDate reformats the
 * version and date strings received from the device.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Media;

namespace LI_Communicator
{
    /// <summary>
    /// SerialDataContainer contains structs for containing serial data retrieved upon communication with the device. Structs are used to ease differentiation between different setting groups.
    /// The values nk, nw, na and nb are bytes that encode parts of the settings, most notably the parking switch.
    /// </summary>
    public static class SerialDataContainer
    {
        /// <summary>
        /// Rebuilt by CalculateSum as the plain sum of the three leading settings and the four
        /// packed bytes.
        /// </summary>
        public static int SUM;
        public static String date;
        public static String version;
        public static String revision;
        public static String tempSettings;

        /// <summary>
        /// The four packed bytes. ParseSettings and CalculateSum write them, and every getter below
        /// only reads them.
        /// </summary>
        public static int nk;
        public static int nw;
        public static int na;
        public static int nb;

        public enum parkingModeOnly { DISABLED = 0, ENABLED = 0x2710 };

        public static int JamDurationValue() { return (na & 0x1f); }
        /// <summary>
        /// Takes the upper three bits of na times 15, adds 15 and subtracts the low five bits. For
        /// na = 0x45 the upper bits give 2 and the low bits 5, so the result is 2*15 + 15 - 5 = 40.
        /// </summary>
        public static int JamRestartTimeValue() { return (((na & 0xe0) >> 5) * 15) + 15 - (na & 0x1f); }
        public static int nValueValue() { return (na & 0xe0) >> 5; }

        public static bool enableLaserAllyValue()
        {
            // A set flag bit means disabled, so this returns true only when bit 0x40 of nb is
            // clear. Riegl and traffic patrol below follow the same inverted rule with bits 0x20
            // and 0x10.
            if ((nb & (int)b.enableLaserAlly.DISABLED) == (int)b.enableLaserAlly.DISABLED) { return false; }
            else { return true; }
        }
        public static bool enableRieglValue()
        {
            if ((nb & (int)b.enableRiegl.DISABLED) == (int)b.enableRiegl.DISABLED) { return false; }
            else { return true; }
        }
        public static bool enableTrafficPatrolValue()
        {
            if ((nb & (int)b.enableTrafficPatrol.DISABLED) == (int)b.enableTrafficPatrol.DISABLED) { return false; }
            else { return true; }
        }
        public static bool jammerBlockedValue()
        {
            if ((nw & (int)w.blockJammer.ENABLED) == (int)w.blockJammer.ENABLED) { return true; }
            else { return false; }
        }
        /// <summary>
        /// Low three bits of nb, so the result lies in 0 to 7.
        /// </summary>
        public static int sensorSensitivityValue() { return (nb & 0x07); }

        public static int ParkingSwitchValue()
        {
            // Returns 1 whenever bit 0x20 of nw is set, whatever the other bits hold.
            if ((nw & 0x20) == 0x20) { return 1; }//parking mode only

            else if ((((nw & 0x80) == (int)w.parkingSwitch.CLOSED) && (nk & (int)k.parkingSwitch.OPEN) == (int)k.parkingSwitch.OPEN))//open
            { return 2; }
            else if (((nw & 0x80) == (int)w.parkingSwitch.CLOSED) && ((nk & (int)k.parkingSwitch.OPEN) == (int)k.parkingSwitch.CLOSED))//closed
            { return 3; }
            else if (((nw & 0x80) == (int)w.parkingSwitch.DISABLED) && ((nk & (int)k.parkingSwitch.OPEN) == (int)k.parkingSwitch.DISABLED))
            { return 4; }
            else { return 5; }
        }

        public static bool RadarWarningEnableXValue() { if ((nk & (int)k.radarWarningEnableX.ENABLE) == (int)k.radarWarningEnableX.ENABLE) { return true; } else { return false; } }
        public static bool RadarWarningEnableKaValue() { if ((nk & (int)k.radarWarningEnableKa.ENABLE) == (int)k.radarWarningEnableKa.ENABLE) { return true; } else { return false; } }
        public static bool RadarWarningEnableKValue() { if ((nk & (int)k.radarWarningEnableK.ENABLE) == (int)k.radarWarningEnableK.ENABLE) { return true; } else { return false; } }
        public static bool ParkingSensorSensitivityValue() { if ((nk & (int)k.parkingSensorSensitivity.HIGH) == (int)k.parkingSensorSensitivity.HIGH) { return true; } else { return false; } }
        /// <summary>
        /// Inverted like the laser ally flag: bit 0x40 of nw set means disabled, so this is true
        /// only when that bit is clear.
        /// </summary>
        public static bool UnknownGunAlertValue() { if ((nw & (int)w.unknownGunAlert.DISABLED) == (int)w.unknownGunAlert.DISABLED) { return false; } else { return true; } }
        public static bool CheckSensor4Value() { if ((nw & (int)w.checkSensor4.ENABLED) == (int)w.checkSensor4.ENABLED) { return true; } else { return false; } }
        public static bool CheckSensor3Value() { if ((nw & (int)w.checkSensor3.ENABLED) == (int)w.checkSensor3.ENABLED) { return true; } else { return false; } }
        public static bool CheckSensor2Value() { if ((nw & (int)w.checkSensor2.ENABLED) == (int)w.checkSensor2.ENABLED) { return true; } else { return false; } }
        public static bool CheckSensor1Value() { if ((nw & (int)w.checkSensor1.ENABLED) == (int)w.checkSensor1.ENABLED) { return true; } else { return false; } }

        public struct settings
        {
            /// <summary>
            /// These are static fields inside a struct, so there is one shared copy for the whole
            /// program. CalculateSum reads them, and ParseSettings writes the first three.
            /// </summary>
            public static int SIAP;
            public static int SIArt;
            public static int psd;

            public static int parkingSwitch_k;
            public static int radarWarningEnableX;
            public static int radarWarningEnableKa;
            public static int radarWarningEnableK;
            public static int parkingSensorSensitivity;

            public static int enableLaserAlly;
            public static int enableRiegl;
            public static int enableTrafficPatrol;

            public static int parkingSwitch_w;
            public static int unknownGunAlert;
            public static int laserDetectOnly;
            public static int blockJammer;
            public static int checkSensor4;
            public static int checkSensor3;
            public static int checkSensor2;
            public static int checkSensor1;

            public static int parkingModeOnly;

            public static int jamDuration;
            /// <summary>
            /// CalculateSum does not use this. The packed na holds only nValue and jamDuration, and
            /// JamRestartTimeValue derives the restart time from them.
            /// </summary>
            public static int jamRestartTime;
            public static int nValue;
        }

        /// <summary>
        /// Each enum gives 0 to the cleared state, so comparing a masked byte against the nonzero
        /// member tests whether that one bit is set.
        /// </summary>
        public struct k
        {
            public enum parkingSwitch { DISABLED = 0x00, CLOSED = 0x00, OPEN = 0x10 };
            public enum radarWarningEnableX { DISABLE = 0x00, ENABLE = 0x08 };
            public enum radarWarningEnableKa { DISABLE = 0x00, ENABLE = 0x04 };
            public enum radarWarningEnableK { DISABLE = 0x00, ENABLE = 0x02 };
            public enum parkingSensorSensitivity { MIDDLE = 0x00, HIGH = 0x01 };
        }

        public struct w
        {
            public enum parkingSwitch { DISABLED = 0x00, CLOSED = 0x80, OPEN = 0x80 };
            public enum unknownGunAlert { ENABLED = 0x00, DISABLED = 0x40 };
            public enum laserDetectionOnly { DISABLED = 0x00, ENABLED = 0x20 };
            public enum blockJammer { DISABLED = 0x00, ENABLED = 0x10 };
            public enum checkSensor4 { DISABLED = 0x00, ENABLED = 0x08 };
            public enum checkSensor3 { DISABLED = 0x00, ENABLED = 0x04 };
            public enum checkSensor2 { DISABLED = 0x00, ENABLED = 0x02 };
            public enum checkSensor1 { DISABLED = 0x00, ENABLED = 0x01 };
        }

        public struct b
        {
            /// <summary>
            /// CalculateSum adds this field into nb, unlike the other nb parts, which come from the
            /// settings struct.
            /// </summary>
            public static int sensorSensitivity;

            public enum enableLaserAlly { ENABLED = 0x00, DISABLED = 0x40 };
            public enum enableRiegl { ENABLED = 0x00, DISABLED = 0x20 };
            public enum enableTrafficPatrol { ENABLED = 0x00, DISABLED = 0x10 };
        }

        /// <summary>
        /// This function parses the retrieved strings for version and date from the device and gives it a moderate form
        /// </summary>
        public static void ParseVersionAndDate()
        {
            // Drops the first 8 characters of version and the first 7 of date, then adds labels.
            // Both strings must be non-null and at least that long, and a second call would cut
            // into the labels added by the first.
            version = "Software version: " + version.Substring(8, version.Length - 8);
            date = "Datum: " + date.Substring(7, date.Length - 7);
        }

        public static void ParseSettings()
        {
            // A null or empty string leaves every field at its previous value.
            if(tempSettings != null && tempSettings != "")
            {
                // Expects at least seven comma-separated integers in the order SIAP, SIArt, psd,
                // nk, nw, na, nb, with two leading characters before the first number.
                String[] splittedSettingsString = tempSettings.Split(',');

                // TryParse sets a field to 0 when its text is not an integer, so a malformed field
                // reads as zero rather than keeping its old value.
                Int32.TryParse(splittedSettingsString[0].Substring(2, (splittedSettingsString[0].Length-2)), out settings.SIAP);
                Int32.TryParse(splittedSettingsString[1], out settings.SIArt);
                Int32.TryParse(splittedSettingsString[2], out settings.psd);
                Int32.TryParse(splittedSettingsString[3], out nk);
                Int32.TryParse(splittedSettingsString[4], out nw);
                Int32.TryParse(splittedSettingsString[5], out na);
                Int32.TryParse(splittedSettingsString[6], out nb);
            }
        }

        public static void CalculateSum()
        {
            // Each field is expected to hold 0 or its own distinct bit, so the additions below act
            // as a bitwise OR. For example, radarWarningEnableX = 0x08 and radarWarningEnableK =
            // 0x02 with the rest 0 give nk = 0x0A.
            SUM = 0;

            nk = 0;
            nk += settings.parkingSwitch_k;
            nk += settings.radarWarningEnableX;
            nk += settings.radarWarningEnableKa;
            nk += settings.radarWarningEnableK;
            nk += settings.parkingSensorSensitivity;

            nw = 0;
            nw += settings.parkingSwitch_w;
            nw += settings.unknownGunAlert;
            nw += settings.laserDetectOnly;
            nw += settings.blockJammer;
            nw += settings.checkSensor4;
            nw += settings.checkSensor3;
            nw += settings.checkSensor2;
            nw += settings.checkSensor1;

            na = 0;
            // jamDuration must stay below 32 to keep out of the three nValue bits. nValue = 2 and
            // jamDuration = 5 give na = 0x45, which the getters above decode back to 2 and 5.
            na += (settings.nValue << 5);
            na += settings.jamDuration;

            nb = 0;
            nb += settings.enableLaserAlly;
            nb += settings.enableRiegl;
            nb += settings.enableTrafficPatrol;
            nb += b.sensorSensitivity;

            // Must come after the packed bytes above are rebuilt, since SUM adds their new values
            // to the three leading settings.
            SUM = settings.SIAP + settings.SIArt + settings.psd + nk + nw + na + nb;
        }
    }
}
