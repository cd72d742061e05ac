/*
 * Supplies languages, regions, currency symbols, internationalization settings and localized
 * resource strings for the web application. Languages come from a JSON list of culture codes read
 * through the file accessor and matched against .NET cultures. Regions are built from every
 * specific culture. Both lists are cached in fields, each behind its own lock. Settings are read
 * and written through the configuration provider, either under the "GlobalSetting" identity or
 * under a given identity id, and any missing value is filled from a built-in default set. Every
 * save method first checks its input against the available lists and throws
 * ArgumentOutOfRangeException on a mismatch.
 */
using Framework.Dependencies;
using Framework.Web.Types.Configuration;
using Framework.Web.Types.Internationalization;
using Framework.Web.Types.Logging;

using Hmi.Web.Configuration.Interfaces;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Web;

using Framework.Web.Types;
using ResourceSet = Framework.Web.Types.Internationalization.ResourceSet;
namespace Hmi.Web.Internationalization
{
    [FactoryProductionTarget(typeof(IWebInternationalizationProvider), Lifetime = FactoryTargetLifetime.Singleton)]
    public class WebInternationalizationProvider : IWebInternationalizationProvider
    {
        #region Constants / Embedded Types

        /// <summary>
        /// The folder and file name are passed as a pair to the file accessor, which resolves where
        /// the language list lives.
        /// </summary>
        private const string AppDataFolder = "I18N";
        private const string LanguageFile = "languages.json";
        private const string LoggingCategory = "Internationalization";

        /// <summary>
        /// These names form the identity/type/identifier/key path under which settings are stored
        /// in the configuration provider. The getters match only on ItemKey.
        /// </summary>
        public const string ItemType_InternationalizationSettings = "InternationalizationSettings";
        public const string Item_LanguageSettings = "LanguageSettings";
        public const string Item_RegionalSettings = "RegionalSettings";
        public const string Key_DisplayLanguageSpecifier = "DisplayLanguageSpecifier";
        public const string Key_PreferredCurrencySymbol = "PreferredCurrencySymbol";

        #endregion
        #region Readonly Data Members

        private readonly IWebLogger _webLogger;
        private readonly IFileAccessor _fileAccessor;
        private readonly IWebConfigurationProvider _configurationProvider;

        /// <summary>
        /// Each cache has a separate lock, so building the region list never waits on a language
        /// file read or a resource file read.
        /// </summary>
        private readonly object _regionsLock = new object();
        private readonly object _languagesLock = new object();
        private readonly object _resourceSetsLock = new object();

        /// <summary>
        /// Caches loaded resource sets for the life of this instance, keyed by the lowercased
        /// locale name joined directly to the set name.
        /// </summary>
        private readonly Dictionary<string, ResourceSet> _resourceSets = new Dictionary<string, ResourceSet>();

        /// <summary>
        /// Fallback values used wherever the configuration store has no entry, or has an entry that
        /// cannot be parsed.
        /// </summary>
        private readonly InternationalizationSettings DefaultSettings = new InternationalizationSettings
        {
            CurrencyCode = "USD",
            DisplayCurrencyCodeWithMonetaryValue = true,
            Language = "en",
            PreferredCurrencySymbol = "$",
            Region = "en-US"
        };

        #endregion
        #region Data Members

        /// <summary>
        /// Null until first built. If no valid language is found, _languages stays null, so each
        /// later call reads the file again and returns the English-only default.
        /// </summary>
        private RegionIdentifier[] _regions;
        private LanguageIdentifier[] _languages;

        #endregion

        #region Constructors

        /// <summary>
        /// Pulls its dependencies from ConfigurationSupport, a named Logger and ObjectFactory
        /// instead of taking them as parameters.
        /// </summary>
        public WebInternationalizationProvider()
        {
            _configurationProvider = ConfigurationSupport.ConfigurationProvider;
            _webLogger = new Logger("WebInternationalizationProvider").Instance;

            _fileAccessor = ObjectFactory.Resolve<IFileAccessor>();
        }

        // Dedicated constructor for unit testing. In the normal flow, it does not matter whether the ObjectFactory is used for construction of this class not.
        public WebInternationalizationProvider(IWebLogger webLogger, IFileAccessor fileAccessor, IWebConfigurationProvider configurationProvider)
        {
            // Each dependency is required. A null argument fails construction immediately rather
            // than at first use.
            _webLogger = webLogger ?? throw new ArgumentNullException(nameof(webLogger));
            _fileAccessor = fileAccessor ?? throw new ArgumentNullException(nameof(fileAccessor));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        }

        #endregion

        public LanguageIdentifier[] GetAvailableLanguages()
        {
            return GetAvailableLanguages(false);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We do not want to take down the whole system due to an exception here.")]
        public LanguageIdentifier[] GetAvailableLanguages(bool refreshCache)
        {
            // Holding the lock across the refresh, the file read and the assignment means
            // concurrent callers never see a half-built list or read the file twice at once.
            lock (_languagesLock)
            {
                if (refreshCache)
                {
                    // Clearing the cache forces the file to be read and parsed again below.
                    _languages = null;
                }

                if (_languages != null)
                {
                    return _languages;
                }

                if (_fileAccessor.FileExists(AppDataFolder, LanguageFile))
                {
                    try
                    {
                        // Distinct removes only exact duplicates. "en" and "EN" both survive here,
                        // and both resolve to the same culture below, which gives two identical
                        // entries.
                        var codes = JsonSerializer.Deserialize<string[]>(_fileAccessor.ReadAllText(AppDataFolder, LanguageFile, null)).Distinct();
                        var languages = new List<LanguageIdentifier>();

                        foreach (var languageCode in codes)
                        {
                            // The code is matched case-insensitively, but the stored specifier is
                            // the culture's own Name, so "EN-us" is kept as "en-US". The display
                            // name is the culture's native name.
                            var matchedCulture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.Equals(languageCode, StringComparison.InvariantCultureIgnoreCase));
                            if (matchedCulture == null)
                            {
                                _webLogger.LogError(LoggingCategory, $@"Unrecognized language code in languages.json: {languageCode}.");
                                continue;
                            }

                            languages.Add(new LanguageIdentifier { LanguageSpecifier = matchedCulture.Name, LanguageDisplayName = matchedCulture.NativeName });
                        }

                        // The list is cached only when at least one code matched. An empty or
                        // all-invalid file falls through to the English default and is read again
                        // next time.
                        if (languages.Any())
                        {
                            _languages = languages.OrderBy(l => l.LanguageDisplayName).ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        _webLogger.LogError(LoggingCategory, @"Failed to get the list of supported languages from I18N\languages.json. Defaulting to English only.", ex);
                    }
                }

                return _languages ?? new[]
                {
                    new LanguageIdentifier {LanguageSpecifier = "en", LanguageDisplayName = "English"}
                };
            }
        }

        public RegionIdentifier[] GetAvailableRegions()
        {
            lock (_regionsLock)
            {
                // Built once and then reused. RegionInfo is created from each culture name to get
                // its ISO currency code and its currency symbol, so every region carries a
                // DefaultCurrency.
                return _regions ?? (_regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(region => new RegionIdentifier {RegionSpecifier = region.Name, RegionDisplayName = region.NativeName, DefaultCurrency = new CurrencyIdentifier {CurrencyCode = new RegionInfo(region.Name).ISOCurrencySymbol, CurrencySymbol = new RegionInfo(region.Name).CurrencySymbol}}).ToArray());
            }
        }

        #region Currencies & Price formatting

        /// <summary>
        /// Returns the region's own currency symbol, or "$" from DefaultSettings when the region is
        /// unknown or has no symbol. Each fallback is logged as a warning.
        /// </summary>
        public string GetCurrencySymbolForRegion(string region)
        {
            var result = DefaultSettings.PreferredCurrencySymbol;
            // The comparison ignores case. A null region never matches, so it takes the "$"
            // fallback.
            var matchedRegion = GetAvailableRegions().FirstOrDefault(r => r.RegionSpecifier.Equals(region, StringComparison.InvariantCultureIgnoreCase));
            if (matchedRegion == null)
            {
                _webLogger.LogWarning(LoggingCategory, $@"Could not find region with identifier {region}. Using {result} for the currency symbol.");
            }
            else if (matchedRegion.DefaultCurrency?.CurrencySymbol == null)
            {
                _webLogger.LogWarning(LoggingCategory, $@"Could not find a currency symbol for region {region}. Using {result} for the currency symbol.");
            }

            return matchedRegion?.DefaultCurrency?.CurrencySymbol ?? result;
        }

        public IEnumerable<string> GetCurrencySymbols()
        {
            // Recomputed on every call with no cache. The result is the distinct set of currency
            // symbols used by any culture, sorted, and it serves as the whitelist in
            // SaveSystemRegionalSettings.
            return CultureInfo.GetCultures(CultureTypes.AllCultures).Select(culture => culture.NumberFormat.CurrencySymbol).Distinct().OrderBy(s => s).ToArray();
        }

        public string GetDefaultCurrencySymbol()
        {
            // A stored value that is empty or whitespace is treated like a missing one and
            // replaced by "$".
            var configuredValue = ConfigurationSupport.GetConfigurationValue(_configurationProvider, ItemType_InternationalizationSettings, Item_RegionalSettings, Key_PreferredCurrencySymbol, DefaultSettings.PreferredCurrencySymbol);
            if (!string.IsNullOrWhiteSpace(configuredValue))
            {
                return configuredValue;
            }

            return DefaultSettings.PreferredCurrencySymbol;
        }

        #endregion
        #region Settings Accessors

        /// <summary>
        /// Reads every InternationalizationSettings entry stored for "GlobalSetting" and fills each
        /// missing key from DefaultSettings.
        /// </summary>
        public InternationalizationSettings GetSystemSettings()
        {
            var result = _configurationProvider.GetConfigurationValuesForIdentity("GlobalSetting", ItemType_InternationalizationSettings);

            // Keys are compared ignoring case, and the first matching entry wins when duplicates
            // exist.
            var ccs = result.FirstOrDefault(s => s.ItemKey.Equals("PreferredCurrencyCode", StringComparison.InvariantCultureIgnoreCase))?.Value;
            // TryParse fails on a null or non-boolean value, and the default (true) is used then.
            // The "True"/"False" strings written by SaveSystemRegionalSettings parse back
            // correctly.
            if (!bool.TryParse(result.FirstOrDefault(s => s.ItemKey.Equals("DisplayCurrencyCodeWithMonetaryValue", StringComparison.InvariantCultureIgnoreCase))?.Value, out var dcc))
            {
                dcc = DefaultSettings.DisplayCurrencyCodeWithMonetaryValue;
            }
            var l = result.FirstOrDefault(s => s.ItemKey.Equals(Key_DisplayLanguageSpecifier, StringComparison.InvariantCultureIgnoreCase))?.Value;
            var pcs = result.FirstOrDefault(s => s.ItemKey.Equals(Key_PreferredCurrencySymbol, StringComparison.InvariantCultureIgnoreCase))?.Value;
            var r = result.FirstOrDefault(s => s.ItemKey.Equals("DisplayRegionSpecifier", StringComparison.InvariantCultureIgnoreCase))?.Value;

            return new InternationalizationSettings
            {
                CurrencyCode = ccs ?? DefaultSettings.CurrencyCode,
                DisplayCurrencyCodeWithMonetaryValue = dcc,
                Language = l ?? DefaultSettings.Language,
                PreferredCurrencySymbol = pcs ?? DefaultSettings.PreferredCurrencySymbol,
                Region = r ?? DefaultSettings.Region
            };
        }

        /// <summary>
        /// Same lookup and defaulting as GetSystemSettings, but for the given identity. Values
        /// stored only under "GlobalSetting" are not consulted here, so a missing user key gets the
        /// built-in default, not the system value.
        /// </summary>
        public InternationalizationSettings GetUserSettings(string identityId)
        {
            var result = _configurationProvider.GetConfigurationValuesForIdentity(identityId, ItemType_InternationalizationSettings);

            var ccs = result.FirstOrDefault(s => s.ItemKey.Equals("PreferredCurrencyCode", StringComparison.InvariantCultureIgnoreCase))?.Value;
            if (!bool.TryParse(result.FirstOrDefault(s => s.ItemKey.Equals("DisplayCurrencyCodeWithMonetaryValue", StringComparison.InvariantCultureIgnoreCase))?.Value, out var dcc))
            {
                dcc = DefaultSettings.DisplayCurrencyCodeWithMonetaryValue;
            }
            var l = result.FirstOrDefault(s => s.ItemKey.Equals(Key_DisplayLanguageSpecifier, StringComparison.InvariantCultureIgnoreCase))?.Value;
            var pcs = result.FirstOrDefault(s => s.ItemKey.Equals(Key_PreferredCurrencySymbol, StringComparison.InvariantCultureIgnoreCase))?.Value;
            var r = result.FirstOrDefault(s => s.ItemKey.Equals("DisplayRegionSpecifier", StringComparison.InvariantCultureIgnoreCase))?.Value;

            return new InternationalizationSettings
            {
                CurrencyCode = ccs ?? DefaultSettings.CurrencyCode,
                DisplayCurrencyCodeWithMonetaryValue = dcc,
                Language = l ?? DefaultSettings.Language,
                PreferredCurrencySymbol = pcs ?? DefaultSettings.PreferredCurrencySymbol,
                Region = r ?? DefaultSettings.Region
            };
        }

        #endregion
        #region Update Settings Methods

        public LanguageIdentifier SaveSystemLanguageSettings(string language)
        {
            // Matching is exact and case-sensitive against the canonical specifier, so "en-us" is
            // rejected when the list holds "en-US". This uses the cached list, unlike
            // SaveUserLanguageSettings.
            var matchedLanguage = GetAvailableLanguages().FirstOrDefault(l => l.LanguageSpecifier == language);
            if (matchedLanguage == null)
            {
                _webLogger.LogError(LoggingCategory, $@"Attempt was made to set the system language to {language}, but that is not a supported language.");
                throw new ArgumentOutOfRangeException(nameof(language), language, @"Unsupported language");
            }

            // Because the match above was exact, the stored string is identical to the matched
            // specifier.
            _configurationProvider.SaveConfigurationValue("GlobalSetting", ItemType_InternationalizationSettings, Item_LanguageSettings, Key_DisplayLanguageSpecifier, language);
            return matchedLanguage;
        }

        public RegionIdentifier SaveSystemRegionalSettings(string region, string currencySymbol)
        {
            // The symbol is checked against symbols from all cultures, not against the chosen
            // region. For example, "€" can be saved together with region "en-US".
            if (!GetCurrencySymbols().Contains(currencySymbol))
            {
                var errorMessage = @"The specified currency symbol is not supported: " + currencySymbol;
                _webLogger.LogError(LoggingCategory, errorMessage);
                throw new ArgumentOutOfRangeException(nameof(currencySymbol), currencySymbol, errorMessage);
            }

            // Matched ignoring case. The canonical RegionSpecifier, not the caller's spelling, is
            // what gets stored.
            var matchedRegion = GetAvailableRegions().FirstOrDefault(r => r.RegionSpecifier.Equals(region, StringComparison.InvariantCultureIgnoreCase));
            if (matchedRegion == null)
            {
                var errorMessage = @"The specified region is not supported: " + region;
                _webLogger.LogError(LoggingCategory, errorMessage);
                throw new ArgumentOutOfRangeException(nameof(region), region, errorMessage);
            }

            // All four regional values are saved in one call. DisplayCurrencyCodeWithMonetaryValue
            // is "True" when more than one region uses the chosen symbol. "$" is shared by several
            // specific cultures, so choosing it stores "True" and makes the currency code shown
            // alongside amounts.
            var entries = new[]
            {
                new ConfigurationEntry {OwnerIdentityId = "GlobalSetting", ItemType = ItemType_InternationalizationSettings, ItemIdentifier = Item_RegionalSettings, ItemKey = "PreferredCurrencyCode", Value = matchedRegion.DefaultCurrency.CurrencyCode},
                new ConfigurationEntry {OwnerIdentityId = "GlobalSetting", ItemType = ItemType_InternationalizationSettings, ItemIdentifier = Item_RegionalSettings, ItemKey = "DisplayCurrencyCodeWithMonetaryValue", Value = IsCurrencySymbolAmbiguous(currencySymbol).ToString(CultureInfo.InvariantCulture)},
                new ConfigurationEntry {OwnerIdentityId = "GlobalSetting", ItemType = ItemType_InternationalizationSettings, ItemIdentifier = Item_RegionalSettings, ItemKey = Key_PreferredCurrencySymbol, Value = currencySymbol},
                new ConfigurationEntry {OwnerIdentityId = "GlobalSetting", ItemType = ItemType_InternationalizationSettings, ItemIdentifier = Item_RegionalSettings, ItemKey = "DisplayRegionSpecifier", Value = matchedRegion.RegionSpecifier}
            };
            _configurationProvider.SaveConfigurationValues(entries);

            // The returned currency symbol is the one the caller chose, while the currency code
            // comes from the region's default currency.
            return new RegionIdentifier
            {
                RegionDisplayName = matchedRegion.RegionDisplayName,
                RegionSpecifier = matchedRegion.RegionSpecifier,
                DefaultCurrency = new CurrencyIdentifier
                {
                    CurrencySymbol = currencySymbol,
                    CurrencyCode = matchedRegion.DefaultCurrency.CurrencyCode
                }
            };
        }

        public LanguageIdentifier SaveUserLanguageSettings(string identityId, string language)
        {
            // Passing true rereads languages.json on every user save, so newly added languages are
            // accepted without a restart. It also refreshes the cache used by the other callers.
            var matchedLanguage = GetAvailableLanguages(true).FirstOrDefault(l => l.LanguageSpecifier == language);
            if (matchedLanguage == null)
            {
                _webLogger.LogError(LoggingCategory, $@"Attempt was made to set the user's language to {language}, but that is not a supported language.");
                throw new ArgumentOutOfRangeException(nameof(language), language, @"Unsupported language");
            }

            _configurationProvider.SaveConfigurationValue(identityId, ItemType_InternationalizationSettings, Item_LanguageSettings, Key_DisplayLanguageSpecifier, language);
            return matchedLanguage;
        }

        public RegionIdentifier SaveUserRegionalSettings(string identityId, string region)
        {
            var matchedRegion = GetAvailableRegions().FirstOrDefault(r => r.RegionSpecifier.Equals(region, StringComparison.InvariantCultureIgnoreCase));
            if (matchedRegion == null)
            {
                var errorMessage = @"The specified region is not supported: " + region;
                _webLogger.LogError(LoggingCategory, errorMessage);
                throw new ArgumentOutOfRangeException(nameof(region), region, errorMessage);
            }

            // Only the region specifier is written for the user. The user's stored currency
            // entries are left unchanged.
            var entries = new[]
            {
                new ConfigurationEntry {OwnerIdentityId = identityId, ItemType = ItemType_InternationalizationSettings, ItemIdentifier = Item_RegionalSettings, ItemKey = "DisplayRegionSpecifier", Value = matchedRegion.RegionSpecifier}
            };
            _configurationProvider.SaveConfigurationValues(entries);

            // Unlike the system variant, the region's default currency symbol is returned here,
            // because the user cannot pick a symbol.
            return new RegionIdentifier
            {
                RegionDisplayName = matchedRegion.RegionDisplayName,
                RegionSpecifier = matchedRegion.RegionSpecifier,
                DefaultCurrency = new CurrencyIdentifier
                {
                    CurrencySymbol = matchedRegion.DefaultCurrency.CurrencySymbol,
                    CurrencyCode = matchedRegion.DefaultCurrency.CurrencyCode
                }
            };
        }

        #endregion

        #region Resource Strings

        public ResourceSet GetStringsForResourceSetAndLocale(string resourceSet, string localeName)
        {
            // Always yields exactly one set, because a one-element request produces one result
            // entry, which is empty when no file was found.
            return GetStringsForResourceSetsAndLocale(new[] {resourceSet}, localeName).FirstOrDefault();
        }

        public IReadOnlyCollection<ResourceSet> GetStringsForResourceSetsAndLocale(string[] resourceSets, string localeName)
        {
            if (resourceSets == null)
            {
                throw new ArgumentNullException(nameof(resourceSets));
            }

            // The whole loop, including .resx file reads, runs under the lock. Concurrent requests
            // for uncached sets therefore load one at a time.
            lock (_resourceSetsLock)
            {
                var result = new List<ResourceSet>();

                // Duplicate names are loaded and returned once. Results keep the order of the
                // first occurrence of each name.
                foreach (var requestedResourceSet in resourceSets.Distinct())
                {
                    // For example, locale "fr-FR" and set "Labels" give "fr-frlabels". A null
                    // locale gives just "labels", which is separate from any locale-specific key.
                    var cacheKey = (localeName + requestedResourceSet).ToLowerInvariant();
                    if (_resourceSets.ContainsKey(cacheKey))
                    {
                        result.Add(_resourceSets[cacheKey]);
                        continue;
                    }

                    var resource = new ResourceSet { ResourceSetName = requestedResourceSet };

                    // A null path means no candidate file exists. The set is then returned with no
                    // strings, and that empty set is cached as well, so a file added later is not
                    // read by this instance.
                    var filePath = FindMatchingResxFile(localeName, requestedResourceSet);

                    var strings = new List<ResourceString>();
                    if (filePath != null)
                    {
                        using (var reader = new ResXResourceReader(filePath))
                        {
                            foreach (DictionaryEntry entry in reader)
                            {
                                // Both the key and the value of each .resx entry are turned into
                                // strings through ToString.
                                strings.Add(new ResourceString { Key = entry.Key.ToString(), Value = entry.Value.ToString() });
                            }
                        }
                    }

                    resource.Strings = strings;
                    
                    // To improve performance, cache the resources.
                    if (!_resourceSets.ContainsKey(cacheKey))
                    {
                        _resourceSets.Add(cacheKey, resource);
                    }

                    result.Add(resource);
                }

                return result;
            }
        }

        /// <summary>
        /// Looks in the "Resources" folder beside the application root directory and tries
        /// candidates in order. For locale "pt-BR" and resource "Common" the order is
        /// Common.pt-BR.resx, Common.pt.resx, Common.resx, then Common.en.resx. It returns the
        /// first candidate that exists, or null.
        /// </summary>
        private static string FindMatchingResxFile(string localeName, string resourceName)
        {
            var found = false;
            string filePath = null;

            // Find language-culture file
            var localeRootPath = Path.Combine(HttpRuntime.AppDomainAppPath, @"..\Resources");
            // A null locale skips both locale-specific candidates and starts from the neutral
            // file.
            if (localeName != null)
            {
                var resourceFileName = resourceName + "." + localeName + ".resx";
                filePath = Path.Combine(localeRootPath, resourceFileName);
                found = File.Exists(filePath);
            }

            // Find language-neutral file
            if (!found && localeName != null && localeName.Contains(@"-"))
            {
                // Split always returns at least one element, so for "zh-Hant-TW" this takes "zh".
                var shortLocaleName = localeName.Split('-').FirstOrDefault();
                var resourceFileName = resourceName + "." + shortLocaleName + ".resx";
                filePath = Path.Combine(localeRootPath, resourceFileName);
                found = File.Exists(filePath);
            }

            // Fall back to dev language file
            if (!found)
            {
                var resourceFileName = resourceName + ".resx";
                filePath = Path.Combine(localeRootPath, resourceFileName);
                found = File.Exists(filePath);
            }

            // Fall back to explicitly specified defaultLanguage
            if (!found)
            {
                var resourceFileName = resourceName + ".en.resx";
                filePath = Path.Combine(localeRootPath, resourceFileName);
                found = File.Exists(filePath);
            }

            // filePath still holds the last candidate tried, so null must be returned explicitly
            // when nothing matched.
            if (!found)
            {
                return null;
            }

            return filePath;
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// True when the symbol is the default currency symbol of more than one region. This
        /// decides whether the currency code should accompany monetary values.
        /// </summary>
        private bool IsCurrencySymbolAmbiguous(string currencySymbol)
        {
            return GetAvailableRegions().Count(r => r.DefaultCurrency.CurrencySymbol == currencySymbol) > 1;
        }

        #endregion
    }
}
