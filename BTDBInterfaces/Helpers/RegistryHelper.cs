using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using garretra.abcm.Datatier.DAL;
using Microsoft.Win32;
namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	/// <summary>
	/// Summary description for RegistryHelper.
	/// </summary>
	internal class RegistryHelper
	{
		//This class is help directly access Read/Write/Delete registry values. 

		//Actual registry keeps below structures are - 
		//Root->IASForesightFG->AccessController->Initialization->AppGUID
		//Root->IASForesightFG->AccessController->Initialization->HostGUID
		//Root->IASForesightFG->AccessController->Initialization->SharedResourceDLL
		//Root->IASForesightFG->AccessController->Replication->Publisher 
		//Root->IASForesightFG->AccessController->Replication->Subscriber
		//Key -> Root->IASForesightFG->AccessController
		//Types(sub folders) -> Initialization,Replication
		//Names(values of each subfolder) ->AppGUID,HostGUID,SharedResourceDLL,Publisher,Subscriber

		//By default, creates key for HKEY_LOCAL_MACHINE
		private Microsoft.Win32.RegistryKey rootKey;
		internal RegistryHelper()
		{
			// The root defaults to HKEY_LOCAL_MACHINE until RootKey is set.
			rootKey = Microsoft.Win32.Registry.LocalMachine;
		}

		//Change root of your registry here...
		internal Microsoft.Win32.RegistryKey RootKey
		{
			get
			{
				return rootKey;
			} 
			set
			{
				rootKey = value;
			}
		}

		//Checks whether requested KeyPath exists or not
		internal bool CheckKeyExists(string KeyPath)
		{
			// OpenSubKey returns null for a missing key, and the key opened for the test is closed
			// at once.
			Microsoft.Win32.RegistryKey fsubkey = rootKey.OpenSubKey(KeyPath);
			//if the key does not exist, return false
			if (fsubkey == null)
				return false;
			fsubkey.Close();
			return true;
		}

		//Creates/Opens key
		internal bool OpenKey(string KeyPath)
		{
			// Nothing is created and no handle is kept; this only tests that the key exists.
			Microsoft.Win32.RegistryKey fsubkey = rootKey.OpenSubKey(KeyPath);
			//if the key does not exist, return false
			if (fsubkey == null)
				return false;
			fsubkey.Close();
			return true;
		}

		//To delete registry subkey
		internal void DeleteSubKey(string subKey)
		{
			// This throws if the subkey has children of its own; DeleteSubKeyTree removes those as
			// well.
			rootKey.DeleteSubKey(subKey);
		}

		//To delete registry subkey tree
		internal void DeleteSubKeyTree(string subKey)
		{
			rootKey.DeleteSubKeyTree(subKey);
		}

		internal string GetValue(string KeyPath, string strValue)
		{
			//Name -> strValue/From registry keys folder is nothing but name of each
			//variable which we placed in registry file.. 
			Microsoft.Win32.RegistryKey curSubKey = rootKey.OpenSubKey(KeyPath);
			if (curSubKey == null)
				return null;
			// With a non-empty name, a value that is not listed returns null rather than reaching
			// Convert.ToString.
			if ( strValue != "" )
			{
				//To get all the value names
				string[] subKeyKeys = curSubKey.GetValueNames();
				bool bFound = false;
				//to check whether value exists in the registry or not...
				for ( int i = 0; i < subKeyKeys.Length; i++ )
				{
					if ( subKeyKeys[i] == strValue )
					{
						bFound = true;
						break;
					}
				}
				if ( !bFound )
				{
					curSubKey.Close();
					return null;
				}
			}
			// Non-string values such as DWORDs are converted with invariant culture, and the key
			// is closed on both return paths.
			string strFolderValue = System.Convert.ToString(curSubKey.GetValue(strValue),
				System.Globalization.CultureInfo.InvariantCulture);
			curSubKey.Close();
			return strFolderValue;
		}

	}
}
