/*
 * Holds translated strings in a lazily created singleton and formats numbers for display.
 * Initialize picks the language saved in PlayerPrefs or maps the device language, falling back to
 * English, then starts the ChangeLanguage coroutine. That coroutine fills the dictionary with the
 * English rows first, overwrites them with the non-empty rows of the chosen language, and yields
 * every 500 rows. It then reads the thousand separator from the loaded strings and dispatches
 * LanguageChanged so that views can refresh. The number formatters depend on the separator chosen
 * during the last completed load.
 */
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Social;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Evrivik.RCTM.L10N
{
    public class Localization
    {
        #region Enumerations

        /// <summary>
        /// Values are saved to PlayerPrefs as ints, so their order is persisted. Count and None
        /// come after the real languages, and None means no language is loaded.
        /// </summary>
        public enum Language : int
        {
            Base = 0x00000,
            English = Base,
            French,
            PortugueseBR,
            German,
            Spanish,
            Dutch,
            Russian,
            Italian,
            Count,
            None
        }
        
        #endregion

        #region Singleton

        /// <summary>
        /// Created on first access through Instance. The constructor is private, so Instance is the
        /// only way to obtain the object.
        /// </summary>
        private static Localization instance = null;
        private Localization()
        {
            this.localizedValues = new Dictionary<string, string>();
            // None makes the first ChangeLanguage call load data, because ChangeLanguage only
            // loads when the requested language differs from the current one.
            this.currentLanguage = Language.None;
        }

        #endregion // Singleton

        #region Public variables

        public static readonly string LANGUAGE_SETTING_KEY = "CurrentLanguage";
        public static readonly string LANGUAGE_CODE_ENGLISH = "en";
        public static readonly string LANGUAGE_CODE_FRENCH = "fr";
        public static readonly string LANGUAGE_CODE_ITALIAN = "it";
        public static readonly string LANGUAGE_CODE_GERMAN = "de";
        public static readonly string LANGUAGE_CODE_SPANISH = "es";
        public static readonly string LANGUAGE_CODE_PORTUGUESE_BR = "ptBR";
        public static readonly string LANGUAGE_CODE_DUTCH = "nl";
        public static readonly string LANGUAGE_CODE_RUSSIAN = "ru";

        public static readonly string LANGUAGE_FILE_NAME_PREFIX = "L10N_";

        /// <summary>
        /// True while the ChangeLanguage coroutine fills the dictionary across several frames.
        /// During that time, lookups may return keys or partial text.
        /// </summary>
        public bool isLoadingLanguage;
        #endregion

        #region Private variables
        private static readonly string DEFAULT_THOUSAND_SEPARATOR_CHAR = ",";
        private static readonly string DEFAULT_DECIMAL_SEPARATOR_CHAR = ".";
        private static readonly string THOUSAND_SEPARATOR_KEY = "generic__thousand_separator_char";

        private static readonly string FORMAT_DOTZERO_CHAR = ".0";
        private static readonly string FORMAT_DOTZEROZERO_CHAR = ".00";
        private static readonly string FORMAT_3NUMBERS_CHAR = "D3";
        private static readonly string FORMAT_PERCENTAGE_CHAR = "%";
        private static readonly string FORMAT_MILLION_CHAR = "M";
        private static readonly string FORMAT_THOUSAND_CHAR = "K";

        private static readonly string FORMAT_CURRENCY_MARKER = " $";

        private Language currentLanguage;
        private Dictionary<string, string> localizedValues;
        private bool isLoadingGame;
        /// <summary>
        /// Set at the end of each load to a single character. The formatters insert it between
        /// digit groups.
        /// </summary>
        private string currentThousandSeparatorChar;
        /// <summary>
        /// The cached result of comparing the separator with a comma, so formatting does not repeat
        /// the string comparison.
        /// </summary>
        private bool isThousandSeparatorDefault;
        #endregion

        public static Localization Instance
        {
            get 
            {
                if(instance == null)
                {
                    instance = new Localization();
                }

                return instance;
            }

        }

        public Language CurrentLanguage
        {
            get { return this.currentLanguage; }
            // Every assignment also writes the value to PlayerPrefs, so the language chosen in
            // ChangeLanguage is the one Initialize restores on the next launch.
            private set
            {
                this.currentLanguage = value;
                PlayerPrefs.SetInt(Localization.LANGUAGE_SETTING_KEY, (int)this.currentLanguage);
            }
        }

        /// <summary>
        /// Method used to initialize the states of the Localization class. Can be called to reinitialize it too.
        /// </summary>
        public void Initialize()
        {
            int savedLanguage = PlayerPrefs.GetInt(Localization.LANGUAGE_SETTING_KEY, -1);    //NOTE Unity default function to find a key, if not found, return second arg.

            Localization.Language deviceLanguage = Language.None;

            // The device language is only consulted when nothing is saved. After that, the saved
            // value is used even if the device language changes.
            if(savedLanguage == -1)
            {
                SystemLanguage language = Application.systemLanguage;

                switch(language)
                {
                    case SystemLanguage.French:
                    {
                        deviceLanguage = Language.French;
                        break;
                    }
                    case SystemLanguage.Italian:
                    {
                        deviceLanguage = Language.Italian;
                        break;
                    }
                    case SystemLanguage.German:
                    {
                        deviceLanguage = Language.German;
                        break;
                    }
                    case SystemLanguage.Spanish:
                    {
                        deviceLanguage = Language.Spanish;
                        break;
                    }
                    case SystemLanguage.Portuguese:
                    {
                        // Any Portuguese system language uses the Brazilian Portuguese strings.
                        deviceLanguage = Language.PortugueseBR;
                        break;
                    }
                    case SystemLanguage.Dutch:
                    {
                        deviceLanguage = Language.Dutch;
                        break;
                    }
                    case SystemLanguage.Russian:
                    {
                        deviceLanguage = Language.Russian;
                        break;
                    }
                    default:
                    {
                        deviceLanguage = Language.English;
                        break;
                    }
                }
            }
            else
            {
                // The stored int is cast back directly. A value with no case in GetLanguageCode
                // loads the English database.
                deviceLanguage = (Language) savedLanguage;
            }

            // Setting this to none to ensure change language functions
            this.currentLanguage = Language.None;
            // Loading runs as a coroutine, so strings become available only in later frames.
            // Listeners should wait for LanguageChanged.
            CoroutineRunner.RunCoroutine(this.ChangeLanguage(deviceLanguage));
        }

        public string GetLocalizedString(string stringId)
        {
            string localizedText;
            // A missing key is returned unchanged, so a missing translation shows the key instead
            // of throwing.
            if(!this.localizedValues.TryGetValue(stringId, out localizedText))
            {
                return stringId;
            }
            return localizedText;
        }

        public IEnumerator ChangeLanguage(Language lang)
        {
            // Requesting the language that is already loaded does nothing, and the event is not
            // dispatched again.
            if(this.currentLanguage != lang)
            {
                this.isLoadingLanguage = true;
                // Assigned through the property before loading, so the preference is stored and
                // the non-English check below already sees the new language.
                this.CurrentLanguage = lang;

                // The dictionary is emptied immediately, so lookups made while the coroutine is
                // still running return keys until the rows are read back in.
                this.localizedValues.Clear();

                // Load English just in case some keys are missing.(Which again shouldn't happen - Not Enforced, though)
                List<LocalizationData> localizedDbContent = GameDataManager.GetListFromDatabase<LocalizationData>(GetLanguageCode(Language.English));
                for (int i = 0, n = localizedDbContent.Count; i < n; i++)
                {
                    // Pauses at i = 0, 500, 1000 and so on. With 1200 rows there are three pauses,
                    // and the first comes before any row is read.
                    if(i % 500 == 0) yield return null;
                    LocalizationData locData = localizedDbContent[i];
                    if(locData.strValue != null)
                    {
                        this.localizedValues[locData.strId] = locData.strValue;
                    }
                    else
                    {
                        // A null English value is stored as an empty string, so that key resolves
                        // to empty text rather than to the key itself.
                        this.localizedValues[locData.strId] = string.Empty;
                    }
                }

                // Replace with currentLanguage
                if(this.currentLanguage != Language.English)
                {
                    localizedDbContent = GameDataManager.GetListFromDatabase<LocalizationData>(GetLanguageCode(this.currentLanguage));
                    for (int i = 0, n = localizedDbContent.Count; i < n; i++)
                    {
                        // The i > 0 test skips a pause before the first row. With 1200 rows this
                        // loop pauses at 500 and 1000.
                        if(i > 0 && i % 500 == 0) yield return null;
                        LocalizationData locData = localizedDbContent[i];
                        // Only non-empty translations replace entries, so a missing or empty
                        // translation keeps the English text.
                        if(locData.strValue != null && locData.strValue.Length > 0)
                        {
                            this.localizedValues[locData.strId] = locData.strValue;
                        }
                    }
                }

                // TryGetValue sets the field to null when the key is absent, so the default is put
                // back here.
                if(!this.localizedValues.TryGetValue(THOUSAND_SEPARATOR_KEY, out this.currentThousandSeparatorChar))
                {
                    this.currentThousandSeparatorChar = DEFAULT_THOUSAND_SEPARATOR_CHAR;
                }
                
                int length = this.currentThousandSeparatorChar.Length;
                // Only a single character is accepted. An empty or longer value, such as a
                // two-character string, falls back to a comma.
                if(length == 0 || length > 1)
                {
                    this.currentThousandSeparatorChar = DEFAULT_THOUSAND_SEPARATOR_CHAR;
                }
                this.isThousandSeparatorDefault = this.currentThousandSeparatorChar == DEFAULT_THOUSAND_SEPARATOR_CHAR; // NOTE to avoid repeated string comparison ops on every call, we store the bool.

                // Dispatched after the separator is set, so listeners that format numbers when
                // they receive this event use the new separator.
                EventSystem.Dispatch<LocalizationEvent>(LocalizationEvent.LanguageChanged);
                this.isLoadingLanguage = false;
            }
        }

        public string StringFormatParkValue(float parkValue, bool dropDecimal = false)
        {
            // Values below 1000 are rounded and shown without a suffix. For example, 999.6 becomes
            // "1000".
            if(parkValue < 1000.0f)
            {
                return Mathf.RoundToInt(parkValue).ToString();
            }

            StringBuilder builder;
            int divFactor = 0;

            // Divides by 1000 at most twice and counts the divisions for the suffix. For example,
            // 2345 becomes 2.345 with divFactor 1, and 4,500,000 becomes 4.5 with divFactor 2.
            while(parkValue >= 1000.0f && divFactor < 2)
            {
                parkValue /= 1000.0f;
                divFactor++;
            }

            // With dropDecimal, scaled values below 100 are floored, so 56,789 becomes "56"
            // followed by K.
            if(dropDecimal == true && parkValue < 100.0f)
            {
                float valueToDisplay = Mathf.Floor(parkValue);
                builder = new StringBuilder(valueToDisplay.ToString());
            }
            else if(parkValue < 10.0f)
            {
                // Truncates to two decimals instead of rounding, so 2.345 is shown as 2.34 and
                // 2345 displays as 2.34K.
                float valueToDisplay = Mathf.Floor(parkValue * 100.0f) / 100.0f;
                builder = new StringBuilder(valueToDisplay.ToString(Localization.FORMAT_DOTZEROZERO_CHAR));
                if(this.isThousandSeparatorDefault == false)
                {
                    // When the loaded thousand separator is not a comma, the decimal point is
                    // replaced with a comma, not with the loaded separator.
                    builder = builder.Replace(Localization.DEFAULT_DECIMAL_SEPARATOR_CHAR, Localization.DEFAULT_THOUSAND_SEPARATOR_CHAR);
                }
            }
            else if(parkValue < 100.0f)
            {
                // Truncates to one decimal, so 56.789 becomes 56.7 and 56,789 displays as 56.7K.
                float valueToDisplay = Mathf.Floor(parkValue * 10.0f) / 10.0f;
                builder = new StringBuilder(valueToDisplay.ToString(Localization.FORMAT_DOTZERO_CHAR));
                if(this.isThousandSeparatorDefault == false)
                {
                    builder = builder.Replace(Localization.DEFAULT_DECIMAL_SEPARATOR_CHAR, Localization.DEFAULT_THOUSAND_SEPARATOR_CHAR);
                }
            }
            else
            {
                builder = new StringBuilder();
                // Scaled values of 100 or more are grouped like currency. Because the loop stops
                // at two divisions, 2e12 becomes 2,000,000 followed by M.
                if( parkValue <= int.MaxValue )
                {
                    int intValue = Mathf.RoundToInt(parkValue);
                    // Builds the digits from the right in groups of three, and only the leftmost
                    // group is left unpadded. For 1,234,567 the steps give "567", then "234,567",
                    // then "1,234,567". For 1,005 the result is "1,005".
                    while(intValue > 0)
                    {
                        int lastThird = intValue % 1000;

                        // To avoid leading digit separator
                        if(builder.Length > 0)
                        {
                            builder.Insert(0, this.currentThousandSeparatorChar);
                        }

                        intValue /= 1000;
                        if(intValue == 0)
                        {
                            builder.Insert(0, lastThird.ToString()); // No zero padded prefix on last.
                        }
                        else
                        {
                            builder.Insert(0, lastThird.ToString(Localization.FORMAT_3NUMBERS_CHAR));
                        }
                    }
                }
                else
                {
                    float valueToDisplay = parkValue / 1000000.0f;
                    builder.Append(StringFormatGameCurrency(valueToDisplay));
                }
            }
            
            // The suffix reflects how many divisions were done: one gives K, and two give M.
            if(divFactor >= 2)
            {
                builder.Append(Localization.FORMAT_MILLION_CHAR);
            }
            else if(divFactor == 1)
            {
                builder.Append(Localization.FORMAT_THOUSAND_CHAR);
            }

            return builder.ToString();
        }

        public string StringFormatGameCurrency(float currencyValue)
        {
            // Values below 1000 are rounded with no grouping, so 999.4 gives "999" and 999.6 gives
            // "1000".
            if(currencyValue < 1000.0f)
            {
                return Mathf.RoundToInt(currencyValue).ToString();
            }

            StringBuilder builder = new StringBuilder();
            
            // Up to int.MaxValue, the value is rounded and grouped with the same right-to-left
            // loop used by StringFormatParkValue.
            if(currencyValue <= int.MaxValue)
            {
                int intValue = Mathf.RoundToInt(currencyValue);
                while(intValue > 0)
                {
                    int lastThird = intValue % 1000;

                    // To avoid leading digit separator
                    if(builder.Length > 0)
                    {
                        builder.Insert(0, this.currentThousandSeparatorChar);
                    }

                    intValue /= 1000;
                    if(intValue == 0)
                    {
                        builder.Insert(0, lastThird.ToString()); // No zero padded prefix on last.
                    }
                    else
                    {
                        builder.Insert(0, lastThird.ToString(Localization.FORMAT_3NUMBERS_CHAR));
                    }
                }
            }
            else
            {
                // Larger values are split into whole billions and a remainder. The billions are
                // formatted recursively, which also groups them when they reach 1000 or more.
                float parentValue = Mathf.Floor(currencyValue/1000000000.0f);
                float childValue = currencyValue - parentValue*1000000000.0f;

                builder.Append(StringFormatGameCurrency(parentValue));
                builder.Append(this.currentThousandSeparatorChar);
                int childInt = Mathf.RoundToInt(childValue);
                // The remainder is written as three zero-padded groups. For example, 12,345,678
                // gives "012", "345" and "678", so 5,012,345,678 reads as 5,012,345,678.
                builder.Append((childInt / 1000000).ToString(Localization.FORMAT_3NUMBERS_CHAR));
                builder.Append(this.currentThousandSeparatorChar);
                builder.Append((childInt / 1000 % 1000).ToString(Localization.FORMAT_3NUMBERS_CHAR));
                builder.Append(this.currentThousandSeparatorChar);
                builder.Append((childInt % 1000).ToString(Localization.FORMAT_3NUMBERS_CHAR));
            }

            return builder.ToString();
        }

        public string StringFormatGameCurrencyWithSign(float currencyValue)
        {
            // Appends the marker after the number, so 1500 gives "1,500 $" when the separator is a
            // comma.
            return this.StringFormatGameCurrency(currencyValue) + FORMAT_CURRENCY_MARKER;
        }

        public string StringFormatPercentage(float percentageValue)
        {
            // Floors the value, so 99.9 shows as "99%" and -0.5 shows as "-1%".
            return Mathf.FloorToInt(percentageValue).ToString() + Localization.FORMAT_PERCENTAGE_CHAR;
        }

        public string StringFormatIntPercentage(int percentageValue)
        {
            return percentageValue.ToString() + Localization.FORMAT_PERCENTAGE_CHAR;
        }

        #region Static method
        /// <summary>
        /// Returns the database name, not just the language code: the L10N_ prefix plus the code.
        /// Language.French gives "L10N_fr", while English, None, Count and any other value give
        /// "L10N_en". ChangeLanguage passes this name to GameDataManager.
        /// </summary>
        public static string GetLanguageCode(Language language)
        {
            StringBuilder builder = new StringBuilder(Localization.LANGUAGE_FILE_NAME_PREFIX);
            switch(language)
            {
                case Language.French     : builder.Append(Localization.LANGUAGE_CODE_FRENCH);		    break;
                case Language.Italian    : builder.Append(Localization.LANGUAGE_CODE_ITALIAN);	        break;
                case Language.German     : builder.Append(Localization.LANGUAGE_CODE_GERMAN);		    break;
                case Language.Spanish    : builder.Append(Localization.LANGUAGE_CODE_SPANISH);	        break;
                case Language.PortugueseBR: builder.Append(Localization.LANGUAGE_CODE_PORTUGUESE_BR);   break;
                case Language.Dutch      : builder.Append(Localization.LANGUAGE_CODE_DUTCH);		    break;
                case Language.Russian    : builder.Append(Localization.LANGUAGE_CODE_RUSSIAN);		    break;
                case Language.English    : // NOTE Default behavior of English.
                case Language.None       : // NOTE: fallthrough
                default: builder.Append(Localization.LANGUAGE_CODE_ENGLISH);
                    break;
            }

            return builder.ToString();
        }
        #endregion
    }
}
