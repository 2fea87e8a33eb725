/*
 * Keeps the list of selectable UI languages and reads text from the Strings resources. SetLanguage
 * sets the thread cultures and the resource culture, then raises a LocalizedStrings change so
 * bindings read the texts again. The static GetText overloads resolve a key and put marker text in
 * place of missing entries. The instance GetText adds escape handling and argument formatting on
 * top of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using evdaro.Communication.Wpf;
using System.Windows.Controls;
using evdaro.UserInterface;
using System.IO.Ports;

namespace evdaro.Communication.Wpf
{
    public class Localization : INotifyPropertyChanged
    {
        private List<Language> _languages;

        public List<Language> Languages
        {
            get { return _languages; }
            set { _languages = value; }
        }

        public Localization()
        {
            // The first entry copies the thread's UI culture at construction time, and every
            // lookup below falls back to it.
            Languages = new List<Language>() {
                    new Language() { FriendlyName ="System", Name = Thread.CurrentThread.CurrentUICulture.Name},
                    new Language() { FriendlyName ="Englisch", Name = "en" },
                    new Language() { FriendlyName ="Deutsch", Name = "de" }
                };
        }

        public Language GetLanguageByName(string name)
        {
            // Compares culture names without regard to case. If no name matches, the first
            // (system) entry is returned.
            var item = Languages.FirstOrDefault(m => m.Name.ToLower() == name.ToLower());
            if (item != null)
                return item;
            else
                return Languages[0];
        }
        public Language GetLanguageByCulture(CultureInfo ci)
        {
            var item = Languages.FirstOrDefault(m => m.Name.ToLower() == ci.Name.ToLower());
            if (item != null)
                return item;
            else
                return Languages[0];
        }
        public Language InvariantLanguage
        {
            get
            {
                return Languages[0];
            }
        }

        /// <summary>
        /// Static, so every Localization instance hands out the same Strings object.
        /// </summary>
        private static Strings _loc = new Strings();
        
        public Strings LocalizedStrings
        {
            get
            {
                return _loc;
            }
            set
            {
                // The assigned value is not stored; the setter only raises the notification, which
                // makes bindings read the shared instance again.
                OnPropertyChanged("LocalizedStrings");
            }
        }

        #region Resource Manager To Object 

        public static string GetText(ResourceManager resourceManager, string key)
        {
            string result = string.Empty;
            // An exception during lookup is swallowed and leaves result empty. A missing key makes
            // GetString return null, which gives the marker text instead.
            try
            {
                result = resourceManager.GetString(key);
            }
            catch (Exception)
            {
            }

            if (result == null)
                return "RESX ENTRY NOT LOCALIZED";
            else
                return result;
        }
        public static string GetText(string resourceKey)
        {
            return GetText(Strings.ResourceManager, resourceKey);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Set Language

        internal void SetLanguage(Language item)
        {
            // An unknown culture name throws here, before any culture is changed.
            CultureInfo ci = new CultureInfo(item.Name);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Strings.Culture = ci;
            LocalizedStrings = new Strings();
        }
        public string GetText(string resourceKey, params string[] arr)
        {
            var ret = GetText(resourceKey);
            // Turns a literal backslash-n stored in the resource text into a line break, and a
            // literal backslash-t into four spaces.
            ret = ret.Replace("\\n", Environment.NewLine);
            ret = ret.Replace("\\t", "    ");
            if (arr != null)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    // Resource texts number their placeholders from 1, so with two arguments "{1}
                    // of {2}" becomes "{0} of {1}". The loop must run in ascending order; running
                    // it in descending order would turn both placeholders into {0}.
                    ret = ret.Replace("{" + (i + 1) + "}", "{" + i + "}");
                }
                ret = string.Format(ret, arr);
            }
            return ret;
        }

        #endregion


    }
}
