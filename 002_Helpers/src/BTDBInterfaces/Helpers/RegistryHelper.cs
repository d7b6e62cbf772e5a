using Microsoft.Win32;
using System;
using System.Globalization;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
    internal class RegistryHelper
    {
        private RegistryKey rootKey;

        internal RegistryHelper()
        {
            this.rootKey = Registry.LocalMachine;
        }

        internal RegistryKey RootKey
        {
            get
            {
                return rootKey;
            }
            set
            {
                this.rootKey = value;
            }
        }

        internal bool CheckKeyExists(string KeyPath)
        {
            RegistryKey key;
            key = this.rootKey.OpenSubKey(KeyPath);
            if (key == null)
                return false;
            else
                return true;

        }
        internal bool OpenKey(string KeyPath)
        {
            RegistryKey key = this.rootKey.OpenSubKey(KeyPath);
            if (key == null)
                return false;
            else
                return true;
        }

        internal void DeleteSubKey(string subKey)
        {
            this.rootKey.DeleteSubKey(subKey);
        }

        internal void DeleteSubKeyTree(string subKey)
        {
            this.rootKey.DeleteSubKeyTree(subKey);
        }

        internal string GetValue(string KeyPath, string strValue)
        {
            string returnValue = null;
            RegistryKey rk = this.rootKey.OpenSubKey(KeyPath);
            if (strValue != "")
            {
                string[] strRegistryValues = rk.GetValueNames();
                bool blIsAvailable = false;
                for (int i = 0; i < strRegistryValues.Length; i++)
                {
                    if (strRegistryValues[i] == strValue)
                    {
                        blIsAvailable = true;
                        break;
                    }
                }

                if (!blIsAvailable)
                    return null;
            }
            string strVl = Convert.ToString(rk.GetValue(strValue),
                CultureInfo.InvariantCulture);
            returnValue = strVl;

            return returnValue;
        }


    }

}
