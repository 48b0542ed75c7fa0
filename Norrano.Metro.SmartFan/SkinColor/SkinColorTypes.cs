using System;

namespace Norrano.SkinColor
{
    /// <summary>
    /// Board product lines that have their own window look.
    /// </summary>
    public enum MotherboardProductTypes
    {
        Unknown = 0,
        Aorus,
        Gaming,
        Designare,
        Z87,
        B85
    }

    /// <summary>
    /// Skin colours. The names equal the MahApps accent names.
    /// </summary>
    public enum GuiAccentColors
    {
        Unknown = 0,
        Blue,
        Green,
        Orange,
        Red
    }

    /// <summary>
    /// App themes. The names equal the MahApps theme names.
    /// </summary>
    public enum AppThemeTypes
    {
        Unknown = 0,
        Light,
        Dark
    }

    /// <summary>
    /// Carries the new skin colour.
    /// </summary>
    public class GuiAccentColorChangedEventArgs : EventArgs
    {
        public GuiAccentColorChangedEventArgs(GuiAccentColors accentColor)
        {
            AccentColor = accentColor;
        }

        public GuiAccentColors AccentColor { get; private set; }
    }

    /// <summary>
    /// Carries the new app theme.
    /// </summary>
    public class GuiAppThemeChangedEventArgs : EventArgs
    {
        public GuiAppThemeChangedEventArgs(AppThemeTypes appTheme)
        {
            AppTheme = appTheme;
        }

        public AppThemeTypes AppTheme { get; private set; }
    }

    public delegate void AppAccentColorChangedEventHandler(GuiAccentColors newAccentColor);

    public delegate void AppThemeChangedEventHandler(AppThemeTypes newAppTheme);
}
