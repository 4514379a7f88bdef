/*
 * Opens and closes an optical drive's tray through the Windows MCI string interface, and finds the
 * first drive letter from c: to z: that no logical drive uses. CloseDrive and OpenDrive send the
 * same three MCI commands in order: open the drive under the alias driveX, set the door state,
 * then close the alias. GetUnusedDriveID works on its own and shares no state with them.
 */
namespace AutomationUtil
{
    public class DeviceSystem
    {
        /// <summary>
        /// Every call here passes null and 0 for the reply buffer and its length, because no text
        /// reply is read.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winmm.dll", EntryPoint = "mciSendStringA", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern int mciSendString(string mciCommand, System.Text.StringBuilder returnValue, int returnLength, System.IntPtr callback);
        public static void CloseDrive(string DriveID)
        {
            // Only two-character IDs ending in a colon pass, such as "e:"; a root path like "e:\"
            // throws.
            if (DriveID.Length != 2 || !DriveID.EndsWith(":"))
            {
                throw new System.Exception("wrong drive id:" + DriveID);
            }
            // The set command names the device by this alias, and the final close releases the
            // alias so the next call can open it again.
            string command = "open " + DriveID + " type CDAudio alias driveX";
            mciSendString(command, null, 0, System.IntPtr.Zero);
            mciSendString("set driveX door closed", null, 0, System.IntPtr.Zero);
            mciSendString("close driveX", null, 0, System.IntPtr.Zero);
        }
        public static void OpenDrive(string DriveID)
        {
            if (DriveID.Length != 2 || !DriveID.EndsWith(":"))
            {
                throw new System.Exception("wrong drive id:" + DriveID);
            }
            string command = "open " + DriveID + " type CDAudio alias driveX";
            mciSendString(command, null, 0, System.IntPtr.Zero);
            mciSendString("set driveX door open", null, 0, System.IntPtr.Zero);
            mciSendString("close driveX", null, 0, System.IntPtr.Zero);
        }
        public static string GetUnusedDriveID()
        {
            string[] driveIDs = new string[]
            {
                "c:", 
                "d:", 
                "e:", 
                "f:", 
                "g:", 
                "h:", 
                "i:", 
                "j:", 
                "k:", 
                "l:", 
                "m:", 
                "n:", 
                "o:", 
                "p:", 
                "q:", 
                "r:", 
                "s:", 
                "t:", 
                "u:", 
                "v:", 
                "w:", 
                "x:", 
                "y:", 
                "z:"
            };
            // Entries are root paths such as "C:\", so their first two characters are a drive ID.
            string[] driveNames = System.IO.Directory.GetLogicalDrives();
            string allocatedDriveID = "";
            for (int i = 0; i < driveIDs.Length; i++)
            {
                string driveID = driveIDs[i];
                bool bIsDriveIDAlreadyExist = false;
                for (int j = 0; j < driveNames.Length; j++)
                {
                    string driveName = driveNames[j];
                    if (driveName != null && driveName.Length > 2)
                    {
                        allocatedDriveID = driveName.Substring(0, 2);
                        // The comparison ignores case, so "C:" matches "c:".
                        if (string.Compare(allocatedDriveID, driveID, true) == 0)
                        {
                            bIsDriveIDAlreadyExist = true;
                            break;
                        }
                    }
                }
                // The first ID that matches no drive is returned; with C:\ and D:\ present the
                // result is "e:".
                if (!bIsDriveIDAlreadyExist)
                {
                    allocatedDriveID = driveID;
                    break;
                }
            }
            return allocatedDriveID;
        }
    }
}
