using System;
using System.Windows;

namespace Norrano.Resources.EasyTune
{
    /// <summary>
    /// Swaps the skin colour's images and brushes in the application resources.
    /// </summary>
    public static class ResourcesManager
    {
        #region Fields
        private static ResourceDictionary m_appliedResource;
        #endregion

        #region Methods
        /// <summary>
        /// Merges Resources/EasyTune/[colourName].xaml (Blue, Green, Orange or Red) into the
        /// application's resources, in place of the one merged before.
        /// </summary>
        public static bool ApplyResource(Application targetApplication, string colourName)
        {
            bool bRet = false;
            ResourceDictionary newResource = null;

            do
            {
                if ((targetApplication == null) || string.IsNullOrWhiteSpace(colourName))
                {
                    break;
                }

                newResource = new ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/Norrano.Metro.SmartFan;component/Resources/EasyTune/" + colourName + ".xaml", UriKind.Absolute)
                };

                if (m_appliedResource != null)
                {
                    targetApplication.Resources.MergedDictionaries.Remove(m_appliedResource);
                }

                targetApplication.Resources.MergedDictionaries.Add(newResource);
                m_appliedResource = newResource;
                bRet = true;
            } while (false);

            return bRet;
        }
        #endregion
    }
}
