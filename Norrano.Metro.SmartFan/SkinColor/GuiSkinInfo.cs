using System;
using Norrano.Metro.SmartFan;

namespace Norrano.SkinColor
{
    /// <summary>
    /// Reads the shared skin settings (skin colour, app theme, board type) and, while it lives,
    /// checks them every second and reports a changed colour or theme (on a timer thread).
    /// </summary>
    public class GuiSkinInfo : IDisposable
    {
        #region Events
        public event EventHandler<GuiAccentColorChangedEventArgs> GuiAccentColorChanged;

        public event EventHandler<GuiAppThemeChangedEventArgs> GuiAppThemeChanged;
        #endregion

        #region Fields
        private const string REG_VALUE_ACCENT_COLOR = "AccentColor";
        private const string REG_VALUE_APP_THEME = "AppTheme";
        private const string REG_VALUE_MOTHERBOARD_TYPE = "MotherboardType";
        private const int VAL_WATCH_INTERVAL = 1000;

        private readonly System.Threading.Timer m_watchTimer;
        private GuiAccentColors m_accentColor;
        private AppThemeTypes m_appTheme;
        #endregion

        #region Constructors
        public GuiSkinInfo()
        {
            GetColor(out m_accentColor);
            GetAppTheme(out m_appTheme);

            m_watchTimer = new System.Threading.Timer(WatchTimer_Tick, null, VAL_WATCH_INTERVAL, VAL_WATCH_INTERVAL);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The skin colour; Blue when none is set.
        /// </summary>
        public bool GetColor(out GuiAccentColors accentColor)
        {
            return Read(REG_VALUE_ACCENT_COLOR, GuiAccentColors.Blue, out accentColor);
        }

        /// <summary>
        /// The app theme; Unknown (keep the program's own) when none is set.
        /// </summary>
        public bool GetAppTheme(out AppThemeTypes appTheme)
        {
            return Read(REG_VALUE_APP_THEME, AppThemeTypes.Unknown, out appTheme);
        }

        /// <summary>
        /// The board product line; Unknown when none is set.
        /// </summary>
        public bool GetMotherboardType(out MotherboardProductTypes motherboardType)
        {
            return Read(REG_VALUE_MOTHERBOARD_TYPE, MotherboardProductTypes.Unknown, out motherboardType);
        }

        public void Dispose()
        {
            m_watchTimer.Dispose();
        }

        /// <summary>
        /// Gives the stored name as T, or the default when it is missing or unknown (then false).
        /// </summary>
        private static bool Read<T>(string valueName, T defaultValue, out T value) where T : struct
        {
            bool bRet = Enum.TryParse(GuiSettings.Read(valueName), true, out value);

            if (!bRet)
            {
                value = defaultValue;
            }

            return bRet;
        }

        private void WatchTimer_Tick(object state)
        {
            GuiAccentColors newAccentColor = GuiAccentColors.Blue;
            AppThemeTypes newAppTheme = AppThemeTypes.Unknown;

            GetColor(out newAccentColor);
            if (newAccentColor != m_accentColor)
            {
                m_accentColor = newAccentColor;
                GuiAccentColorChanged?.Invoke(this, new GuiAccentColorChangedEventArgs(newAccentColor));
            }

            GetAppTheme(out newAppTheme);
            if (newAppTheme != m_appTheme)
            {
                m_appTheme = newAppTheme;
                GuiAppThemeChanged?.Invoke(this, new GuiAppThemeChangedEventArgs(newAppTheme));
            }
        }
        #endregion
    }
}
