using AutomationUtil;

namespace InfoCollect
{
    /// <summary>
    /// The login used for every host: from Settings, or from the INI section that -dpath names.
    /// </summary>
    public class AccountProfile
    {
        public string Account;
        public string Password;
        public int Port;

        /// <summary>
        /// A profileKey names a section of the program's INI file whose Account, Password and Port
        /// keys replace the settings. When the verifier cannot log in with the result, Password
        /// is empty.
        /// </summary>
        public static AccountProfile GetAccountProfile(string host, string profileKey, IConnectionVerifier verifier)
        {
            AccountProfile profile = new AccountProfile();
            profile.Account = Properties.Settings.Default.Account;
            profile.Password = Properties.Settings.Default.Password;
            profile.Port = Properties.Settings.Default.Port;
            if (!string.IsNullOrEmpty(profileKey))
            {
                INIUtil iniUtil = new INIUtil(RemoteSync.SshSyncWorker.IniPath);
                profile.Account = iniUtil.IniReadValue(profileKey, "Account") ?? profile.Account;
                profile.Password = iniUtil.IniReadValue(profileKey, "Password") ?? profile.Password;
                string port = iniUtil.IniReadValue(profileKey, "Port");
                if (port != null)
                {
                    profile.Port = int.Parse(port);
                }
            }
            if (!verifier.TestConnection(host, profile.Port, profile.Account, profile.Password))
            {
                profile.Password = "";
            }
            return profile;
        }
    }
}
