/*
 * Supplies localized UI text from one embedded string table. The Strings class builds a single
 * ResourceManager over the Strings resources in its own assembly the first time it is asked, and
 * exposes one typed getter per key. Localization hands that same manager to the WpfLocalization
 * base and offers a static GetText for code, while LocalizationExtension resolves a key for markup
 * through it. All three routes share the one cached manager, so the resource base name set in
 * Strings decides what every route can find. Only the typed getters honor Strings.Culture; the
 * other two routes pass no culture of their own.
 */
using evdaro.Localization;
using System;
using System.Resources;

namespace PelraVik.OptiC3.Localization
{
    /// <summary>
    /// Binds the WpfLocalization base to this assembly's string table rather than to any other
    /// resource source.
    /// </summary>
    public class Localization : WpfLocalization
    {

        public override ResourceManager GetResourceManager()
        {
            // Always answers with the shared, lazily created Strings manager, so the base and the
            // static helpers below read the very same table instance.
            return Strings.ResourceManager;
        }

        /// <summary>
        /// Static shortcut for code that cannot use markup: it forwards the key and any format
        /// arguments unchanged, with Strings.ResourceManager fixed as the table, so callers never
        /// need to reach the internal Strings class. What an absent key or a mismatched argument
        /// count produces is decided inside WpfLocalization.GetText, not here.
        /// </summary>
        public static string GetText(string key, params string[] arr)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, key, arr);
        }

    }

    /// <summary>
    /// Lets markup name a key and receive its text; the key handed to the constructor is stored by
    /// the base and read back below as LocalizationKey.
    /// </summary>
    public class LocalizationExtension : WpfLocalizationExtension
    {

        public LocalizationExtension(string localizationKey) : base(localizationKey)
        {
        }

        /// <summary>
        /// Looks the key up at the moment the markup is evaluated and returns a plain string, so
        /// text already shown does not follow a later change of culture unless the markup is
        /// evaluated again. The serviceProvider argument is not consulted, and no format arguments
        /// are passed, so any placeholders in the entry stay unfilled.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }

    }

    /// <summary>
    /// Typed access to the Strings resource table: every getter is a one-line lookup whose key is
    /// exactly its own property name, so adding an entry means adding both the resource and a
    /// property with the identical string.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings
    {
        /// <summary>
        /// Cached manager, null until ResourceManager is first read and then kept for the life of
        /// the process; nothing in this class resets it.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// Culture passed to every typed lookup; it stays null unless Culture is set, and a null
        /// culture makes ResourceManager use the calling thread's current UI culture at each call.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        /// <summary>
        /// The constructor is empty; every member used elsewhere in this file is static, so no
        /// instance is needed.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built on first access, so nothing is loaded until some text is actually needed;
                // every later read returns the same instance.
                if ((resourceMan == null))
                {
                    // The base name must equal the embedded resource's full name, namespace plus
                    // file name; if the two drift apart, lookups throw
                    // MissingManifestResourceException once no culture, neutral included, supplies
                    // a table. Tables for cultures other than the neutral one are searched for in
                    // satellite assemblies belonging to the assembly that holds Strings.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelraVik.OptiC3.Localization.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting this changes the culture for all later typed getters in the process, since the
        /// backing field is static; it does not affect Localization.GetText or
        /// LocalizationExtension, which pass only the manager. Example: with Culture set to de-DE,
        /// reading Zoom tries the de-DE table, then de, then the neutral table, taking the first
        /// one that holds the key.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each getter re-queries the manager on every read, so its value reflects Culture as it
        /// stands at that moment; a key that no table in the fallback chain contains yields null
        /// rather than an exception.
        /// </summary>
        internal static string Arrival
        {
            get
            {
                return ResourceManager.GetString("Arrival", resourceCulture);
            }
        }

        internal static string AutoExposure
        {
            get
            {
                return ResourceManager.GetString("AutoExposure", resourceCulture);
            }
        }

        internal static string AutoFocusFast
        {
            get
            {
                return ResourceManager.GetString("AutoFocusFast", resourceCulture);
            }
        }

        internal static string AutoFocusFull
        {
            get
            {
                return ResourceManager.GetString("AutoFocusFull", resourceCulture);
            }
        }

        internal static string AutoGain
        {
            get
            {
                return ResourceManager.GetString("AutoGain", resourceCulture);
            }
        }

        internal static string AutoIris
        {
            get
            {
                return ResourceManager.GetString("AutoIris", resourceCulture);
            }
        }

        internal static string AutoShutter
        {
            get
            {
                return ResourceManager.GetString("AutoShutter", resourceCulture);
            }
        }

        internal static string Binning
        {
            get
            {
                return ResourceManager.GetString("Binning", resourceCulture);
            }
        }

        internal static string BlackReference
        {
            get
            {
                return ResourceManager.GetString("BlackReference", resourceCulture);
            }
        }

        internal static string Brightness
        {
            get
            {
                return ResourceManager.GetString("Brightness", resourceCulture);
            }
        }

        internal static string Browser
        {
            get
            {
                return ResourceManager.GetString("Browser", resourceCulture);
            }
        }

        /// <summary>
        /// CloseIris and IrisClose are two separate entries; each getter reads only its own key, so
        /// changing one translation leaves the other untouched.
        /// </summary>
        internal static string CloseIris
        {
            get
            {
                return ResourceManager.GetString("CloseIris", resourceCulture);
            }
        }

        internal static string DigitalGain
        {
            get
            {
                return ResourceManager.GetString("DigitalGain", resourceCulture);
            }
        }

        internal static string Down
        {
            get
            {
                return ResourceManager.GetString("Down", resourceCulture);
            }
        }

        internal static string Enabled
        {
            get
            {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }

        internal static string FarSettings
        {
            get
            {
                return ResourceManager.GetString("FarSettings", resourceCulture);
            }
        }

        internal static string Focus
        {
            get
            {
                return ResourceManager.GetString("Focus", resourceCulture);
            }
        }

        /// <summary>
        /// Property order has no effect on lookup; Far and FarSettings are matched as whole keys,
        /// never as prefixes of one another.
        /// </summary>
        internal static string Far
        {
            get
            {
                return ResourceManager.GetString("Far", resourceCulture);
            }
        }

        internal static string FlickerReduction
        {
            get
            {
                return ResourceManager.GetString("FlickerReduction", resourceCulture);
            }
        }

        internal static string FocusSpeed
        {
            get
            {
                return ResourceManager.GetString("FocusSpeed", resourceCulture);
            }
        }

        internal static string Gearhead
        {
            get
            {
                return ResourceManager.GetString("Gearhead", resourceCulture);
            }
        }

        internal static string General
        {
            get
            {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }

        internal static string ImageQuality
        {
            get
            {
                return ResourceManager.GetString("ImageQuality", resourceCulture);
            }
        }

        internal static string ImageSharpening
        {
            get
            {
                return ResourceManager.GetString("ImageSharpening", resourceCulture);
            }
        }

        internal static string IpAddress
        {
            get
            {
                return ResourceManager.GetString("IpAddress", resourceCulture);
            }
        }

        internal static string Iris
        {
            get
            {
                return ResourceManager.GetString("Iris", resourceCulture);
            }
        }

        internal static string IrisClose
        {
            get
            {
                return ResourceManager.GetString("IrisClose", resourceCulture);
            }
        }

        internal static string IrisOpen
        {
            get
            {
                return ResourceManager.GetString("IrisOpen", resourceCulture);
            }
        }

        internal static string Left
        {
            get
            {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }

        internal static string LineOffset
        {
            get
            {
                return ResourceManager.GetString("LineOffset", resourceCulture);
            }
        }

        internal static string LinerateDoubling
        {
            get
            {
                return ResourceManager.GetString("LinerateDoubling", resourceCulture);
            }
        }

        internal static string LinescanRate
        {
            get
            {
                return ResourceManager.GetString("LinescanRate", resourceCulture);
            }
        }

        internal static string MotionDetection
        {
            get
            {
                return ResourceManager.GetString("MotionDetection", resourceCulture);
            }
        }

        /// <summary>
        /// With the default IgnoreCase setting keys are case-sensitive, so the resource entry must
        /// be spelled Motorzoom exactly, not MotorZoom.
        /// </summary>
        internal static string Motorzoom
        {
            get
            {
                return ResourceManager.GetString("Motorzoom", resourceCulture);
            }
        }

        /// <summary>
        /// A key of its own, distinct from both Motorzoom and Gearhead; no getter combines the
        /// texts of other entries.
        /// </summary>
        internal static string MotorzoomGearhead
        {
            get
            {
                return ResourceManager.GetString("MotorzoomGearhead", resourceCulture);
            }
        }

        internal static string Near
        {
            get
            {
                return ResourceManager.GetString("Near", resourceCulture);
            }
        }

        internal static string NoiseReduction
        {
            get
            {
                return ResourceManager.GetString("NoiseReduction", resourceCulture);
            }
        }

        internal static string OneTimeWhiteBalance
        {
            get
            {
                return ResourceManager.GetString("OneTimeWhiteBalance", resourceCulture);
            }
        }

        internal static string Output
        {
            get
            {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }

        internal static string Pan
        {
            get
            {
                return ResourceManager.GetString("Pan", resourceCulture);
            }
        }

        internal static string Power
        {
            get
            {
                return ResourceManager.GetString("Power", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the stored text as-is; any state-dependent wording must already be part of the
        /// resource entry itself.
        /// </summary>
        internal static string PoweredOn
        {
            get
            {
                return ResourceManager.GetString("PoweredOn", resourceCulture);
            }
        }

        internal static string Reconnect
        {
            get
            {
                return ResourceManager.GetString("Reconnect", resourceCulture);
            }
        }

        internal static string Refresh
        {
            get
            {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }

        internal static string Right
        {
            get
            {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }

        internal static string Roll
        {
            get
            {
                return ResourceManager.GetString("Roll", resourceCulture);
            }
        }

        internal static string Rotation
        {
            get
            {
                return ResourceManager.GetString("Rotation", resourceCulture);
            }
        }

        internal static string Settings
        {
            get
            {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }

        internal static string Sharpness
        {
            get
            {
                return ResourceManager.GetString("Sharpness", resourceCulture);
            }
        }

        internal static string Shutter
        {
            get
            {
                return ResourceManager.GetString("Shutter", resourceCulture);
            }
        }

        internal static string ShutterEmulation
        {
            get
            {
                return ResourceManager.GetString("ShutterEmulation", resourceCulture);
            }
        }

        internal static string Speed
        {
            get
            {
                return ResourceManager.GetString("Speed", resourceCulture);
            }
        }

        internal static string Status
        {
            get
            {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }

        internal static string StuckPixelCorrection
        {
            get
            {
                return ResourceManager.GetString("StuckPixelCorrection", resourceCulture);
            }
        }

        internal static string SweepTime
        {
            get
            {
                return ResourceManager.GetString("SweepTime", resourceCulture);
            }
        }

        /// <summary>
        /// The key keeps this exact spelling, so the resource entry must be named Synchronisation
        /// with an s for the lookup to succeed.
        /// </summary>
        internal static string Synchronisation
        {
            get
            {
                return ResourceManager.GetString("Synchronisation", resourceCulture);
            }
        }

        internal static string SyncToComputerClock
        {
            get
            {
                return ResourceManager.GetString("SyncToComputerClock", resourceCulture);
            }
        }

        internal static string SyncToGivenTimeOfDay
        {
            get
            {
                return ResourceManager.GetString("SyncToGivenTimeOfDay", resourceCulture);
            }
        }

        internal static string SyncToNextImpulse
        {
            get
            {
                return ResourceManager.GetString("SyncToNextImpulse", resourceCulture);
            }
        }

        /// <summary>
        /// The four synchronisation entries are looked up independently; none falls back to another
        /// when its own key is absent.
        /// </summary>
        internal static string SyncToPtp
        {
            get
            {
                return ResourceManager.GetString("SyncToPtp", resourceCulture);
            }
        }

        internal static string Team
        {
            get
            {
                return ResourceManager.GetString("Team", resourceCulture);
            }
        }

        internal static string Tilt
        {
            get
            {
                return ResourceManager.GetString("Tilt", resourceCulture);
            }
        }

        internal static string Timing
        {
            get
            {
                return ResourceManager.GetString("Timing", resourceCulture);
            }
        }

        /// <summary>
        /// The uppercase CPU suffix is part of the key, so the entry must match it letter for
        /// letter.
        /// </summary>
        internal static string TriggeredByCPU
        {
            get
            {
                return ResourceManager.GetString("TriggeredByCPU", resourceCulture);
            }
        }

        internal static string Up
        {
            get
            {
                return ResourceManager.GetString("Up", resourceCulture);
            }
        }

        internal static string UsagePriority
        {
            get
            {
                return ResourceManager.GetString("UsagePriority", resourceCulture);
            }
        }

        internal static string VideoInputOffset
        {
            get
            {
                return ResourceManager.GetString("VideoInputOffset", resourceCulture);
            }
        }

        internal static string Wavelength
        {
            get
            {
                return ResourceManager.GetString("Wavelength", resourceCulture);
            }
        }

        /// <summary>
        /// Uses the key Wtn, spelled with this exact casing, like every other getter.
        /// </summary>
        internal static string Wtn
        {
            get
            {
                return ResourceManager.GetString("Wtn", resourceCulture);
            }
        }

        internal static string Zoom
        {
            get
            {
                return ResourceManager.GetString("Zoom", resourceCulture);
            }
        }

        internal static string ZoomIn
        {
            get
            {
                return ResourceManager.GetString("ZoomIn", resourceCulture);
            }
        }

        internal static string ZoomOut
        {
            get
            {
                return ResourceManager.GetString("ZoomOut", resourceCulture);
            }
        }

        /// <summary>
        /// The getters ui, uj, ue and uk follow the same pattern, each passing its own lowercase
        /// name as the key; since matching is case-sensitive, their entries must be lowercase too.
        /// </summary>
        internal static string ui
        {
            get
            {
                return ResourceManager.GetString("ui", resourceCulture);
            }
        }

        internal static string uj
        {
            get
            {
                return ResourceManager.GetString("uj", resourceCulture);
            }
        }

        internal static string ue
        {
            get
            {
                return ResourceManager.GetString("ue", resourceCulture);
            }
        }

        internal static string uk
        {
            get
            {
                return ResourceManager.GetString("uk", resourceCulture);
            }
        }
    }
}
