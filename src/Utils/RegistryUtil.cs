using System;
using Microsoft.Win32;

namespace FaxServiceTester.Utils
{
    /// <summary>
    /// The class that provides functionality for Registry
    /// </summary>
	public class RegistryUtil
	{
		/// <summary>
		/// RegistryUtil should not be instantiated
		/// </summary>
		private RegistryUtil(){}

		/// <summary>
		/// Write method to write to a registry
		/// Throws an Exception if something bad happens
		/// </summary>
		/// <param name="RegHive">RegHive can be any one of Registry.CurrentUser, Registry.LocalMachine, etc.</param>
		/// <param name="RegPath">
		/// Full path of the registry leading up to, but not including, the key being set.
		/// If any part of the path does not exist, it is created. Thus, this method should
		/// always succeed, assuming user has rights to create the key.
		/// </param>
		/// <param name="KeyName">Key to set. Can be an empty string, which translates to setting the "(Default)" key.</param> 
		/// <param name="KeyValue">Value to set.</param> 
        public static void WriteToRegistry(RegistryKey RegHive, string RegPath, string KeyName, string KeyValue)
        {
            //split the path into individual subkeys
            string[] subKeyNames = RegPath.Split(new char[] { '\\' });
            // Slot 0 holds the hive and slot i+1 the subkey at depth i. For example, "A\B" splits
            // into 2 names and needs 3 slots.
            RegistryKey[] regKeys = new RegistryKey[subKeyNames.Length + 1];
            regKeys[0] = RegHive;

            try
            {
                //open the individual subkeys, creating them if they don't already exist
                for (int i = 0; i < subKeyNames.Length; i++)
                {
                    // The key is opened writable because the leaf must accept SetValue. CreateSubKey
                    // also returns a writable key.
                    regKeys[i + 1] = regKeys[i].OpenSubKey(subKeyNames[i], true);

                    if (regKeys[i + 1] == null)
                    {
                        //this subkey didn't exist, so create it and make it writable
                        regKeys[i + 1] = regKeys[i].CreateSubKey(subKeyNames[i]);
                    }
                }

                //at this point, the key has been created. Attempt to set the value.
                try
                {
                    regKeys[subKeyNames.Length].SetValue(KeyName, KeyValue);
                }
                catch (NullReferenceException)
                {
                    throw new Exception("Null Reference");
                }
                catch (UnauthorizedAccessException)
                {
                    throw new Exception("Unauthorized Access");
                }
            }
            finally
            {
                // The subkeys opened or created along the path are closed, also when an exception
                // is thrown.
                CloseSubKeys(regKeys);
            }
        }


		public static string ReadFromRegistry(RegistryKey RegHive, string RegPath, string KeyName, string DefaultValue)
		{
			RegistryKey[] regKeys = null;
			try
			{
				string Value = "";

				string[] subKeyNames = RegPath.Split(new char[]{'\\'});
				regKeys = new RegistryKey[subKeyNames.Length + 1];
				regKeys[0] = RegHive;

				for (int i = 0; i < subKeyNames.Length; i++) 
				{
					regKeys[i + 1] = regKeys[i].OpenSubKey(subKeyNames[i]);
					if (i == subKeyNames.Length - 1) 
					{
						// Missing values return DefaultValue. A missing subkey at any depth leaves
						// a null slot, so the next OpenSubKey or GetValue throws and the catch
						// returns DefaultValue.
						Value = regKeys[i + 1].GetValue(KeyName, DefaultValue).ToString();
					}
				}

				return Value;
			}
			catch 
			{
				// Any failure, including a null RegPath, yields DefaultValue rather than an
				// exception.
				return DefaultValue;
			}
			finally
			{
				CloseSubKeys(regKeys);
			}
		}


		public static int ReadFromRegistry(RegistryKey RegHive, string RegPath, string KeyName, int DefaultValue)
		{
			RegistryKey[] regKeys = null;
			try
			{
				int Value = 0;

				string[] subKeyNames = RegPath.Split(new char[]{'\\'});
				regKeys = new RegistryKey[subKeyNames.Length + 1];
				regKeys[0] = RegHive;

				for (int i = 0; i < subKeyNames.Length; i++) 
				{
					regKeys[i + 1] = regKeys[i].OpenSubKey(subKeyNames[i]);
					if (i == subKeyNames.Length - 1) 
					{
						// The cast succeeds only for DWORD values. Any other stored kind, such as
						// a string written by WriteToRegistry, throws and DefaultValue is
						// returned.
						Value = (int)regKeys[i + 1].GetValue(KeyName, DefaultValue);
					}
				}

				return Value;
			}
			catch 
			{
				return DefaultValue;
			}
			finally
			{
				CloseSubKeys(regKeys);
			}
		}


		/// <summary>
		/// Closes the subkeys opened along a path. Slot 0 is the caller's hive and stays open.
		/// </summary>
		private static void CloseSubKeys(RegistryKey[] regKeys)
		{
			if (regKeys == null) return;
			for (int i = 1; i < regKeys.Length; i++)
				if (regKeys[i] != null) regKeys[i].Close();
		}
    }
}
