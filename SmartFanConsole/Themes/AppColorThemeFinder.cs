/*
 * Chooses the brushes that theme the console window for a motherboard product type. Each public
 * method switches on MotherboardProductTypes, then either builds a brush directly or picks a
 * resource key and resolves it with TryFindResource on the supplied element, so lookups follow
 * that element's resource scope. The title-bar tile methods fall back to a transparent brush and
 * never return null. The three logo methods wrap a Canvas resource in a VisualBrush and report its
 * drawing size through out parameters, returning null with a 0×0 size when the canvas is missing.
 * The methods keep no state and can be called in any order.
 */
using System.Windows;
using System.Windows.Media;
using Norrano.SkinColor;

namespace SmartFanConsole.Themes
{
    internal static class AppColorThemeFinder
    {
        /// <summary>
        /// Resource keys resolved against the element passed to each method; a key missing from
        /// that scope sends the method to its fallback rather than throwing.
        /// </summary>
        private const string STR_RESOURCE_KEY_CROSSLINE = "CrossLineTileImageBrush";
        private const string STR_RESOURCE_KEY_CROSSLINE_NARROW = "CrossLineNarrowTileImageBrush";
        private const string STR_RESOURCE_KEY_CROSSLINE_NARROW_WIDE = "CrossLineNarrowWideTileImageBrush";
        private const string STR_RESOURCE_KEY_APP_LOGO_WINDOW_TITLE = "AppBarTitleSmartFanSymbolCanvas";
        private const string STR_RESOURCE_KEY_APP_AORUS_LOGO_WINDOW_TITLE = "AppBarTitleSmartFanAorusSymbolCanvas";
        private const string STR_RESOURCE_KEY_APP_GAMING_LOGO_WINDOW_TITLE = "AppBarTitleSmartFanGamingSymbolCanvas";
        private const string STR_RESOURCE_KEY_APP_NORRANO_TITLE_SYMBOL = "AppBarTitleNorranoSymbolCanvas";
        private const string STR_RESOURCE_KEY_APP_AORUS_TITLE_SYMBOL = "AppBarTitleAorusSymbolCanvas";
        private const string STR_RESOURCE_KEY_APP_BANNER = "AutoTuneBannerCanvas";
        private const string STR_RESOURCE_KEY_APP_AORUS_BANNER = "AutoTuneAorusBannerCanvas";

        /// <summary>
        /// For Aorus, Gaming and Designare the result is a new black brush, or, when
        /// bCrossPatternTileImageBrush is true, the cross-pattern tile resource with
        /// WhiteColorBrush as its fallback; every other type gets WhiteColorBrush. There is no
        /// transparent fallback here, so a scope without WhiteColorBrush yields null.
        /// </summary>
        public static Brush FindWindowBackgroundBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType, bool bCrossPatternTileImageBrush = false)
        {
            Brush findResult = null;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                    {
                        if (bCrossPatternTileImageBrush)
                        {
                            findResult = (Brush)windowObject.TryFindResource("CrossPatternTileImageBrush");

                            // The fallback lookup can itself come back null, which is then
                            // returned as is.
                            if (findResult == null)
                                findResult = (Brush)windowObject.TryFindResource("WhiteColorBrush");
                        }
                        else
                            findResult = new SolidColorBrush(Colors.Black);
                    }
                    break;
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                // Z87, B85 and any value not listed above all share this branch.
                default:
                    {
                        findResult = (Brush)windowObject.TryFindResource("WhiteColorBrush");
                    }
                    break;
            }

            return findResult;
        }

        /// <summary>
        /// The three branded product types get the AccentColorBrush resource, which is null if the
        /// scope lacks it; all other types get a new grey brush created on each call.
        /// </summary>
        public static Brush FindWindowGlowBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType, bool bOnlyFindStandard = true)
        {
            Brush findResult = null;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                    {
                        findResult = (Brush)windowObject.TryFindResource("AccentColorBrush");
                    }
                    break;
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                default:
                    {
                        // Alpha 0xFF makes this grey fully opaque.
                        findResult = new SolidColorBrush(Color.FromArgb(0xFF, 0x30, 0x30, 0x30));
                    }
                    break;
            }

            return findResult;
        }

        /// <summary>
        /// Only Aorus, Gaming and Designare have a key. Both an empty key and a missing resource
        /// produce a transparent SolidColorBrush, so every path returns a non-null brush.
        /// </summary>
        public static Brush FindLeftBackgroundWindowTitleBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType)
        {
            string resourceKey = string.Empty;
            Brush findResult = null;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                    {
                        resourceKey = "LeftSideTileImageBrush";
                    }
                    break;
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                default:
                    {
                        // An empty key means no tile for this product and leads to the transparent
                        // brush below.
                        resourceKey = string.Empty;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(resourceKey) && !string.IsNullOrWhiteSpace(resourceKey))
            {
                // The cast is to ImageBrush, so the resource under this key must be an ImageBrush;
                // a different brush type would throw InvalidCastException instead of reaching the
                // null fallback.
                findResult = (ImageBrush)windowObject.TryFindResource(resourceKey);

                if (findResult == null)
                    findResult = new SolidColorBrush(Colors.Transparent);
            }
            else
                findResult = new SolidColorBrush(Colors.Transparent);

            return findResult;
        }

        /// <summary>
        /// Same key-then-transparent pattern as the left brush, using the cross-line tile for the
        /// branded types; the cast is to the general Brush type, so any brush kind is accepted.
        /// </summary>
        public static Brush FindRightBackgroundWindowTitleBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType)
        {
            string resourceKey = string.Empty;
            Brush findResult = null;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                    {
                        resourceKey = STR_RESOURCE_KEY_CROSSLINE;
                    }
                    break;
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                default:
                    {
                        resourceKey = string.Empty;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(resourceKey) && !string.IsNullOrWhiteSpace(resourceKey))
            {
                findResult = (Brush)windowObject.TryFindResource(resourceKey);

                if (findResult == null)
                    findResult = new SolidColorBrush(Colors.Transparent);
            }
            else
                findResult = new SolidColorBrush(Colors.Transparent);

            return findResult;
        }

        /// <summary>
        /// Narrow variant of the right title brush: the branded types use the narrow-wide
        /// cross-line key, and all others get transparent.
        /// </summary>
        public static Brush FindRightNarrowBackgroundWindowTitleBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType)
        {
            string resourceKey = string.Empty;
            Brush findResult = null;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                    {
                        resourceKey = STR_RESOURCE_KEY_CROSSLINE_NARROW_WIDE;
                    }
                    break;
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                default:
                    {
                        resourceKey = string.Empty;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(resourceKey) && !string.IsNullOrWhiteSpace(resourceKey))
            {
                findResult = (Brush)windowObject.TryFindResource(resourceKey);

                if (findResult == null)
                    findResult = new SolidColorBrush(Colors.Transparent);
            }
            else
                findResult = new SolidColorBrush(Colors.Transparent);

            return findResult;
        }

        /// <summary>
        /// Aorus has its own canvas, Gaming and Designare share one, and Z87, B85 and any other
        /// value use the standard one. On success the out size is the fixed 405×42 for every
        /// product type, not measured from the canvas; on a missing canvas the method returns null
        /// with both sizes 0.
        /// </summary>
        public static VisualBrush FindAppLogoWindowTitleBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType, 
                                                              out double pBrushWidth,
                                                              out double pBrushHeight)
        {
            string resourceKey = string.Empty;
            System.Windows.Controls.Canvas findResult = null;
            VisualBrush visualBrush = null;

            // 先給預設值
            pBrushWidth = 405;
            pBrushHeight = 42;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                    {
                        resourceKey = STR_RESOURCE_KEY_APP_AORUS_LOGO_WINDOW_TITLE;
                    }
                    break;
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                    {
                        resourceKey = STR_RESOURCE_KEY_APP_GAMING_LOGO_WINDOW_TITLE;
                    }
                    break;
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                default:
                    {
                        resourceKey = STR_RESOURCE_KEY_APP_LOGO_WINDOW_TITLE;
                    }
                    break;
            }

            // The cast requires the resource to be a Canvas; an unknown key makes TryFindResource
            // return null, which takes the zero-size branch.
            findResult = (System.Windows.Controls.Canvas)windowObject.TryFindResource(resourceKey);

            if (findResult == null)
            {
                // Both sizes are reset to 0 so they agree with the null brush being returned.
                pBrushWidth = 0;
                pBrushHeight = 0;
                return visualBrush;
            }
            else
            {
                visualBrush = new VisualBrush();
                visualBrush.Visual = findResult;
                // Stretch.None paints the canvas at its natural size instead of scaling it to the
                // area the brush fills.
                visualBrush.Stretch = Stretch.None;
            }

            return visualBrush;
        }

        /// <summary>
        /// Same Canvas-to-VisualBrush pattern with a default size of 160×44; only Aorus selects a
        /// separate symbol, while Gaming, Designare, Z87, B85 and any other value share the other
        /// key.
        /// </summary>
        public static VisualBrush FindCompanyLogoWindowTitleBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType,
                                                                  out double pBrushWidth,
                                                                  out double pBrushHeight)
        {
            string resourceKey = string.Empty;
            System.Windows.Controls.Canvas findResult = null;
            VisualBrush visualBrush = null;

            // 先給預設值
            pBrushWidth = 160;
            pBrushHeight = 44;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                    {
                        resourceKey = STR_RESOURCE_KEY_APP_AORUS_TITLE_SYMBOL;
                    }
                    break;
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                default:
                    {
                        resourceKey = STR_RESOURCE_KEY_APP_NORRANO_TITLE_SYMBOL;
                    }
                    break;
            }

            findResult = (System.Windows.Controls.Canvas)windowObject.TryFindResource(resourceKey);

            if (findResult == null)
            {
                pBrushWidth = 0;
                pBrushHeight = 0;
                return visualBrush;
            }
            else
            {
                visualBrush = new VisualBrush();
                visualBrush.Visual = findResult;
                visualBrush.Stretch = Stretch.None;
            }

            return visualBrush;
        }

        /// <summary>
        /// Banner variant with a default size of 512×65; the three branded types share one banner
        /// canvas and all remaining types use the other.
        /// </summary>
        public static VisualBrush FindAppBannerBrush(FrameworkElement windowObject, MotherboardProductTypes newMotherboardProductType,
                                                     out double pBrushWidth,
                                                     out double pBrushHeight)
        {
            string resourceKey = string.Empty;
            System.Windows.Controls.Canvas findResult = null;
            VisualBrush visualBrush = null;

            // 先給預設值
            pBrushWidth = 512;
            pBrushHeight = 65;

            switch (newMotherboardProductType)
            {
                case MotherboardProductTypes.Aorus:
                case MotherboardProductTypes.Gaming:
                case MotherboardProductTypes.Designare:
                    {
                        resourceKey = STR_RESOURCE_KEY_APP_AORUS_BANNER;
                    }
                    break;
                case MotherboardProductTypes.Z87:
                case MotherboardProductTypes.B85:
                default:
                    {
                        resourceKey = STR_RESOURCE_KEY_APP_BANNER;
                    }
                    break;
            }

            // A missing banner canvas gives null and a 0×0 size, as in the logo methods.
            findResult = (System.Windows.Controls.Canvas)windowObject.TryFindResource(resourceKey);

            if (findResult == null)
            {
                pBrushWidth = 0;
                pBrushHeight = 0;
                return visualBrush;
            }
            else
            {
                visualBrush = new VisualBrush();
                visualBrush.Visual = findResult;
                visualBrush.Stretch = Stretch.None;
            }

            return visualBrush;
        }
    }
}
