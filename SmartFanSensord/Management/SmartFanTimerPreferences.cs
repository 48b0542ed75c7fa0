/*
 * Stores three polling intervals, for the fan hub device scan, motherboard hardware monitoring and
 * graphics card hardware monitoring, as DWORD values under one HKEY_LOCAL_MACHINE subkey. The
 * constructors normalise the product and subfolder names, then InitObjects builds the subkey path,
 * creates missing path entries and records BaseKey and Subkey. Each Read method starts from a
 * default of 5000 and replaces it only when the subkey and value exist and convert cleanly. Each
 * Write method returns false rather than throwing when the subkey is missing or the conversion or
 * write fails. All of them go through the one RegistryKeyHandle created in InitObjects.
 */
using System;
using System.Collections.Generic;
using Norrano.WinRegistry;
using Microsoft.Win32;

namespace SmartFanSensord.Management
{
    public class SmartFanTimerPreferences
    {
        #region Constructions

        /// <summary>
        /// Uses SmartFanSensord as the product name and Configuration as the subfolder.
        /// </summary>
        public SmartFanTimerPreferences() : this(REG_SUBKEY_DEFAULT_ROOT_FOLDER, REG_SUBKEY_FOLDER)
        {

        }

        /// <summary>
        /// Keeps the Configuration subfolder; a null or blank product name still falls back to
        /// SmartFanSensord in the main constructor.
        /// </summary>
        public SmartFanTimerPreferences(string newProductName) : this(newProductName, REG_SUBKEY_FOLDER)
        {

        }

        public SmartFanTimerPreferences(string newProductName, string newSubfolderPath)
        {
            string assignProductName = string.Empty;
            string assignSubfolderPath = string.Empty;

            // Null, empty or whitespace-only names fall back to the defaults, e.g. a product name
            // of "  " becomes SmartFanSensord.
            if ((false == string.IsNullOrEmpty(newProductName)) && 
                (false == string.IsNullOrWhiteSpace(newProductName)) )
            {
                assignProductName = newProductName;
            }
            else
            {
                assignProductName = REG_SUBKEY_DEFAULT_ROOT_FOLDER;
            }

            if ((false == string.IsNullOrEmpty(newSubfolderPath)) &&
                (false == string.IsNullOrWhiteSpace(newSubfolderPath)) )
            {
                assignSubfolderPath = newSubfolderPath;
            }
            else
            {
                assignSubfolderPath = REG_SUBKEY_FOLDER;
            }

            // The result of InitObjects is not checked here; if setup fails, the guards in each
            // Read and Write method see the missing handle or key instead.
            InitObjects(assignProductName, assignSubfolderPath);
        }

        #endregion

        #region APIs

        /// <summary>
        /// Reports the fan hub scan interval through the out parameter, which is set to the default
        /// first so every early exit still leaves a defined value.
        /// </summary>
        public void ReadInterval4FanHub(out int pCurrentScanInterval)
        {
            string regValueName = string.Empty;
            UInt32 temporaryValue = 0;

            pCurrentScanInterval = VAL_DEFAULT_FANHUB_SCAN_DEVICE_INTERVAL;
            // The do/while(false) block lets each guard break to the single exit, leaving the
            // default in place.
            do
            {
                if (true == string.IsNullOrEmpty(this.Subkey))
                {
                    break;
                }

                if (true == string.IsNullOrWhiteSpace(this.Subkey))
                {
                    break;
                }

                if (null == this.m_registryKeyManager)
                {
                    break;
                }

                // A missing subkey or value name is not treated as an error; the caller just gets
                // the default.
                if (false == this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
                {
                    break;
                }

                regValueName = REG_NAME_FANHUB_SCAN_DEVICE_INTERVAL;
                if (false == this.m_registryKeyManager.IsValueNameExist(this.BaseKey, this.Subkey, regValueName))
                {
                    break;
                }

                try
                {
                    this.m_registryKeyManager.ReadDwordValue(this.BaseKey, this.Subkey, regValueName, out temporaryValue);
                    // Convert.ToInt32 throws OverflowException for DWORDs above int.MaxValue, e.g.
                    // 0x80000000, and the catch then restores the default.
                    pCurrentScanInterval = Convert.ToInt32(temporaryValue);
                }
                catch
                {
                    pCurrentScanInterval = VAL_DEFAULT_FANHUB_SCAN_DEVICE_INTERVAL;
                }
            } while (false);
        }

        /// <summary>
        /// Returns true only after WriteDwordValue completes without throwing; this method never
        /// creates the subkey, so it relies on the key InitObjects made.
        /// </summary>
        public bool WriteInterval4FanHub(int newScanInterval)
        {
            bool bRetVal = false;
            string regValueName = string.Empty;
            UInt32 temporaryValue = 0;

            do
            {
                if (true == string.IsNullOrEmpty(this.Subkey))
                {
                    break;
                }

                if (true == string.IsNullOrWhiteSpace(this.Subkey))
                {
                    break;
                }

                if (null == this.m_registryKeyManager)
                {
                    break;
                }

                // Unlike the read path, there is no value-name check before writing.
                if (false == this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
                {
                    break;
                }

                try
                {
                    regValueName = REG_NAME_FANHUB_SCAN_DEVICE_INTERVAL;
                    // Convert.ToUInt32 throws OverflowException for negative intervals, e.g. -1,
                    // so they end in the catch and the method returns false without storing
                    // anything.
                    temporaryValue = Convert.ToUInt32(newScanInterval);
                    this.m_registryKeyManager.WriteDwordValue(this.BaseKey, this.Subkey, regValueName, temporaryValue);
                    bRetVal = true;
                }
                catch
                {
                    bRetVal = false;
                }
            } while (false);

            return bRetVal;
        }

        /// <summary>
        /// Same guard sequence as ReadInterval4FanHub, but against the motherboard value name and
        /// its own default.
        /// </summary>
        public void ReadHardwareMonitorInterval4Motherboard(out int pCurrentInterval)
        {
            string regValueName = string.Empty;
            UInt32 temporaryValue = 0;

            pCurrentInterval = VAL_DEFAULT_MOTHERBOARD_HARDWARE_MONITOR_INTERVAL;
            do
            {
                if (true == string.IsNullOrEmpty(this.Subkey))
                {
                    break;
                }

                if (true == string.IsNullOrWhiteSpace(this.Subkey))
                {
                    break;
                }

                if (null == this.m_registryKeyManager)
                {
                    break;
                }

                if (false == this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
                {
                    break;
                }

                regValueName = REG_NAME_MOTHERBOARD_HARDWARE_MONITOR_INTERVAL;
                if (false == this.m_registryKeyManager.IsValueNameExist(this.BaseKey, this.Subkey, regValueName))
                {
                    break;
                }

                try
                {
                    this.m_registryKeyManager.ReadDwordValue(this.BaseKey, this.Subkey, regValueName, out temporaryValue);
                    // Values above int.MaxValue overflow here and fall back to the default in the
                    // catch.
                    pCurrentInterval = Convert.ToInt32(temporaryValue);
                }
                catch
                {
                    pCurrentInterval = VAL_DEFAULT_MOTHERBOARD_HARDWARE_MONITOR_INTERVAL;
                }
            } while (false);
        }

        /// <summary>
        /// Mirrors WriteInterval4FanHub for the motherboard value; negative input makes it return
        /// false.
        /// </summary>
        public bool WriteHardwareMonitorInterval4Motherboard(int newInterval)
        {
            bool bRetVal = false;
            string regValueName = string.Empty;
            UInt32 temporaryValue = 0;

            do
            {
                if (true == string.IsNullOrEmpty(this.Subkey))
                {
                    break;
                }

                if (true == string.IsNullOrWhiteSpace(this.Subkey))
                {
                    break;
                }

                if (null == this.m_registryKeyManager)
                {
                    break;
                }

                if (false == this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
                {
                    break;
                }

                try
                {
                    regValueName = REG_NAME_MOTHERBOARD_HARDWARE_MONITOR_INTERVAL;
                    temporaryValue = Convert.ToUInt32(newInterval);
                    this.m_registryKeyManager.WriteDwordValue(this.BaseKey, this.Subkey, regValueName, temporaryValue);
                    bRetVal = true;
                }
                catch
                {
                    bRetVal = false;
                }
            } while (false);

            return bRetVal;
        }

        /// <summary>
        /// Same guard sequence as the other reads, but against the graphics card value name and its
        /// own default.
        /// </summary>
        public void ReadHardwareMonitorInterval4GraphicsCard(out int pCurrentInterval)
        {
            string regValueName = string.Empty;
            UInt32 temporaryValue = 0;

            pCurrentInterval = VAL_DEFAULT_GRAPHICS_CARD_HARDWARE_MONITOR_INTERVAL;
            do
            {
                if (true == string.IsNullOrEmpty(this.Subkey))
                {
                    break;
                }

                if (true == string.IsNullOrWhiteSpace(this.Subkey))
                {
                    break;
                }

                if (null == this.m_registryKeyManager)
                {
                    break;
                }

                if (false == this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
                {
                    break;
                }

                regValueName = REG_NAME_GRAPHICS_CARD_HARDWARE_MONITOR_INTERVAL;
                if (false == this.m_registryKeyManager.IsValueNameExist(this.BaseKey, this.Subkey, regValueName))
                {
                    break;
                }

                try
                {
                    this.m_registryKeyManager.ReadDwordValue(this.BaseKey, this.Subkey, regValueName, out temporaryValue);
                    pCurrentInterval = Convert.ToInt32(temporaryValue);
                }
                catch
                {
                    pCurrentInterval = VAL_DEFAULT_GRAPHICS_CARD_HARDWARE_MONITOR_INTERVAL;
                }
            } while (false);
        }

        /// <summary>
        /// Mirrors the other writes for the graphics card value; a missing subkey or a negative
        /// interval gives false.
        /// </summary>
        public bool WriteHardwareMonitorInterval4GraphicsCard(int newInterval)
        {
            bool bRetVal = false;
            string regValueName = string.Empty;
            UInt32 temporaryValue = 0;

            do
            {
                if (true == string.IsNullOrEmpty(this.Subkey))
                {
                    break;
                }

                if (true == string.IsNullOrWhiteSpace(this.Subkey))
                {
                    break;
                }

                if (null == this.m_registryKeyManager)
                {
                    break;
                }

                if (false == this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
                {
                    break;
                }

                try
                {
                    regValueName = REG_NAME_GRAPHICS_CARD_HARDWARE_MONITOR_INTERVAL;
                    temporaryValue = Convert.ToUInt32(newInterval);
                    this.m_registryKeyManager.WriteDwordValue(this.BaseKey, this.Subkey, regValueName, temporaryValue);
                    bRetVal = true;
                }
                catch
                {
                    bRetVal = false;
                }
            } while (false);

            return bRetVal;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Sets BaseKey to HKEY_LOCAL_MACHINE, builds Subkey through RegistryNorranoKeyPath.Get and
        /// creates each missing path entry, then reports whether the final subkey exists.
        /// </summary>
        private bool InitObjects(string productName, string subfolderName)
        {
            bool bRetval = false;
            string strSubkeyPath = string.Empty;
            List<string> pathList = null;

            try
            {
                #region Init Registry Handle

                // The handle is created only once, even if this method runs again on the same
                // instance.
                if (null == this.m_registryKeyManager)
                {
                    this.m_registryKeyManager = new RegistryKeyHandle();
                }

                // The properties are assigned before any key is created, so Subkey is already set
                // when a later creation step throws.
                this.BaseKey = RegistryHive.LocalMachine;
                this.ProductName = productName;
                strSubkeyPath = RegistryNorranoKeyPath.Get(productName, true, subfolderName);
                this.Subkey = strSubkeyPath;

                // Divide the Registry key by path string
                pathList = new List<string>();
                // ToPathList fills pathList from the full subkey path; each entry is then created
                // under HKEY_LOCAL_MACHINE in list order if it is missing.
                RegistryNorranoKeyPath.ToPathList(strSubkeyPath, ref pathList);
                foreach (string eachItem in pathList)
                {
                    if ((true == string.IsNullOrEmpty(eachItem)) || (true == string.IsNullOrWhiteSpace(eachItem)))
                    {
                        continue;
                    }

                    // Entries without a backslash are skipped, so this loop never creates them.
                    if (-1 == eachItem.IndexOf("\\", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // create the Registry key if the sub-folder path doesn't exist
                    if (false == this.m_registryKeyManager.IsSubkeyExist(RegistryHive.LocalMachine, eachItem))
                    {
                        // Any exception from CreateSubKey goes to the catch below and stops the
                        // remaining entries from being created.
                        this.m_registryKeyManager.CreateSubKey(RegistryHive.LocalMachine, eachItem);
                    }
                }

                // On the final step, check whether the Registry key exists
                bRetval = this.m_registryKeyManager.IsSubkeyExist(RegistryHive.LocalMachine, strSubkeyPath);
                #endregion
            }
            catch
            {
                // Any exception makes the method report false; keys already created stay in place.
                bRetval = false;
            }

            return bRetval;
        }

        #endregion

        #region Private key names
        /// <summary>
        /// Default product name and root folder, used when no usable product name is given.
        /// </summary>
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "SmartFanSensord";
        #endregion

        #region Public properties

        public string ProductName
        {
            get;
            protected set;
        }

        public RegistryHive BaseKey
        {
            get;
            protected set;
        }

        /// <summary>
        /// Subkey path relative to BaseKey; it stays null if InitObjects throws before assigning
        /// it, which makes every Read and Write exit early.
        /// </summary>
        public string Subkey
        {
            get;
            protected set;
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Single registry accessor shared by all methods; it stays null if creating it throws, and
        /// every Read and Write checks for that.
        /// </summary>
        private RegistryKeyHandle m_registryKeyManager = null;

        #endregion

        #region Inner Constant

        /// <summary>
        /// Default subfolder passed to RegistryNorranoKeyPath.Get when no usable subfolder name is
        /// given.
        /// </summary>
        private const string REG_SUBKEY_FOLDER = "Configuration";

        /// <summary>
        /// DWORD value names read and written under Subkey, one per interval.
        /// </summary>
        private const string REG_NAME_FANHUB_SCAN_DEVICE_INTERVAL = "FanHubScanDeviceInterval";
        private const string REG_NAME_MOTHERBOARD_HARDWARE_MONITOR_INTERVAL = "MotherboardHardwareMonitorInterval";
        private const string REG_NAME_GRAPHICS_CARD_HARDWARE_MONITOR_INTERVAL = "GraphicsCardHardwareMonitorInterval";

        private const UInt32 VAL_DISABLE_FLAG = 0x00000000;
        private const UInt32 VAL_ENABLE_FLAG = 0x00000001;

        /// <summary>
        /// Defaults the Read methods return when the subkey or value is absent, the read throws, or
        /// the stored DWORD does not fit in an int.
        /// </summary>
        private const int VAL_DEFAULT_FANHUB_SCAN_DEVICE_INTERVAL = 5000;
        private const int VAL_DEFAULT_MOTHERBOARD_HARDWARE_MONITOR_INTERVAL = 5000;
        private const int VAL_DEFAULT_GRAPHICS_CARD_HARDWARE_MONITOR_INTERVAL = 5000;

        #endregion
    }
}
