using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Norrano.WinRegistry
{
    /// <summary>
    /// Reads and writes keys and values of a registry hive through Microsoft.Win32.Registry
    /// (files under MONO_REGISTRY_PATH when run under Mono). Reads and writes throw when the key
    /// or value is missing or the access fails; the Is... checks never throw for a missing key.
    /// </summary>
    public class RegistryKeyHandle
    {
        #region Methods

        public bool IsSubkeyExist(RegistryHive hive, string subkeyPath)
        {
            bool bRet = false;

            using (RegistryKey key = ToBaseKey(hive).OpenSubKey(subkeyPath))
            {
                bRet = (null != key);
            }

            return bRet;
        }

        public bool IsValueNameExist(RegistryHive hive, string subkeyPath, string valueName)
        {
            bool bRet = false;

            using (RegistryKey key = ToBaseKey(hive).OpenSubKey(subkeyPath))
            {
                bRet = (null != key) && (null != key.GetValue(valueName));
            }

            return bRet;
        }

        /// <summary>
        /// Creates the key and any missing parent.
        /// </summary>
        public void CreateSubKey(RegistryHive hive, string subkeyPath)
        {
            ToBaseKey(hive).CreateSubKey(subkeyPath).Dispose();
        }

        public void DeleteSubKeyTree(RegistryHive hive, string subkeyPath)
        {
            ToBaseKey(hive).DeleteSubKeyTree(subkeyPath, false);
        }

        public void DeleteValue(RegistryHive hive, string subkeyPath, string valueName)
        {
            using (RegistryKey key = OpenExisting(hive, subkeyPath, true))
            {
                key.DeleteValue(valueName, false);
            }
        }

        /// <summary>
        /// Replaces the list's content with the names of the key's values.
        /// </summary>
        public void GetValueNames(RegistryHive hive, string subkeyPath, ref List<string> valueNames)
        {
            using (RegistryKey key = OpenExisting(hive, subkeyPath, false))
            {
                valueNames.Clear();
                valueNames.AddRange(key.GetValueNames());
            }
        }

        public void ReadDwordValue(RegistryHive hive, string subkeyPath, string valueName, out UInt32 value)
        {
            using (RegistryKey key = OpenExisting(hive, subkeyPath, false))
            {
                // A DWORD comes back as a (signed) int.
                value = unchecked((UInt32)(int)key.GetValue(valueName));
            }
        }

        /// <summary>
        /// Creates the key when missing, then writes the DWORD.
        /// </summary>
        public void WriteDwordValue(RegistryHive hive, string subkeyPath, string valueName, UInt32 value)
        {
            using (RegistryKey key = ToBaseKey(hive).CreateSubKey(subkeyPath))
            {
                key.SetValue(valueName, unchecked((int)value), RegistryValueKind.DWord);
            }
        }

        public void ReadStringValue(RegistryHive hive, string subkeyPath, string valueName, out string value)
        {
            using (RegistryKey key = OpenExisting(hive, subkeyPath, false))
            {
                value = (string)key.GetValue(valueName);
                if (null == value)
                {
                    throw new IOException("Registry value is missing: " + valueName);
                }
            }
        }

        /// <summary>
        /// Creates the key when missing, then writes the string.
        /// </summary>
        public void WriteStringValue(RegistryHive hive, string subkeyPath, string valueName, string value)
        {
            using (RegistryKey key = ToBaseKey(hive).CreateSubKey(subkeyPath))
            {
                key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Reads a string value holding T as XML (XmlSerializer).
        /// </summary>
        public void ReadXmlValue<T>(RegistryHive hive, string subkeyPath, string valueName, out T value)
        {
            string xml = null;

            ReadStringValue(hive, subkeyPath, valueName, out xml);
            using (StringReader reader = new StringReader(xml))
            {
                value = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes T as XML (XmlSerializer) into a string value.
        /// </summary>
        public void WriteXmlValue<T>(RegistryHive hive, string subkeyPath, string valueName, T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                WriteStringValue(hive, subkeyPath, valueName, writer.ToString());
            }
        }

        private static RegistryKey ToBaseKey(RegistryHive hive)
        {
            return RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        }

        private static RegistryKey OpenExisting(RegistryHive hive, string subkeyPath, bool bWritable)
        {
            RegistryKey ret = ToBaseKey(hive).OpenSubKey(subkeyPath, bWritable);

            if (null == ret)
            {
                throw new IOException("Registry key is missing: " + subkeyPath);
            }

            return ret;
        }

        #endregion
    }
}
