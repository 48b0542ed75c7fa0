using System;
using System.Globalization;
using System.Linq;
using Norrano.Metro.SmartFan;

namespace Norrano.MultiLanguage
{
    /// <summary>
    /// The active UI language: the shared Language setting (a three-letter ISO 639-2 code such as
    /// "eng"), or the system's UI language when none is set. While it lives it checks the setting
    /// every second and reports a change (on a timer thread).
    /// </summary>
    public class MultiLanguagePath : IDisposable
    {
        #region Events
        public event EventHandler<MultiLanguageChangedEventArgs> MultiLanguageChanged;
        #endregion

        #region Fields
        private const string REG_VALUE_LANGUAGE = "Language";
        private const int VAL_WATCH_INTERVAL = 1000;

        private readonly System.Threading.Timer m_watchTimer;
        private string m_languageCode;
        #endregion

        #region Constructors
        public MultiLanguagePath()
        {
            GetLanguage(out m_languageCode);

            m_watchTimer = new System.Threading.Timer(WatchTimer_Tick, null, VAL_WATCH_INTERVAL, VAL_WATCH_INTERVAL);
        }
        #endregion

        #region Methods
        public bool GetLanguage(out string languageCode)
        {
            bool bRet = true;

            languageCode = GuiSettings.Read(REG_VALUE_LANGUAGE);
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                languageCode = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Whether a culture of that language is known.
        /// </summary>
        public bool IsSupport(string languageCode)
        {
            return FindCulture(languageCode) != null;
        }

        /// <summary>
        /// Whether that language is written right to left.
        /// </summary>
        public bool IsFlowDirectionRightToLeft(string languageCode)
        {
            CultureInfo culture = FindCulture(languageCode);

            return (culture != null) && culture.TextInfo.IsRightToLeft;
        }

        public void Dispose()
        {
            m_watchTimer.Dispose();
        }

        private static CultureInfo FindCulture(string languageCode)
        {
            return CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                              .FirstOrDefault(culture => string.Equals(culture.ThreeLetterISOLanguageName, languageCode, StringComparison.OrdinalIgnoreCase));
        }

        private void WatchTimer_Tick(object state)
        {
            string newLanguageCode = null;

            GetLanguage(out newLanguageCode);
            if (!string.Equals(newLanguageCode, m_languageCode, StringComparison.OrdinalIgnoreCase))
            {
                m_languageCode = newLanguageCode;
                MultiLanguageChanged?.Invoke(this, new MultiLanguageChangedEventArgs(newLanguageCode));
            }
        }
        #endregion
    }
}
