/*
 * Builds the application's look by merging XAML resource dictionaries into
 * Application.Current.Resources. LoadTheme removes what the previous call merged, adds the
 * built-in dictionaries, then walks a folder tree of local XAML files. Before merging each local
 * file it rewrites that file's layout keys from the panel configuration. Each source string the
 * theme path merges is recorded in loadedResourceDictionaryList, and UnloadTheme uses only that
 * list to find them again. The value converter dictionary has its own field and its own load and
 * unload pair, and most load failures are logged and skipped so the rest still loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Lorvalor.Client.Common;
using Lorvalor.Client.Common.Attributes;
using Lorvalor.Client.Common.Attributes.Enums;
using Lorvalor.Client.Common.Interfaces;

namespace Lorvalor.Client.Module
{
    public static class ThemeManager
    {
        /// <summary>
        /// Built-in theme files, resolved as Themes/&lt;name&gt; inside the executing assembly and
        /// merged in this order.
        /// </summary>
        private static readonly List<string> defaultResourceDictionaryList = new List<string>
        {
            "LorvaLorButton.xaml",
            "LorvaLorTextBox.xaml",
            "AweBrowser.xaml",
            "CircularProgressBar.xaml",
            "ClockDigital.xaml",
            "ClockAnalog.xaml",
            "ScrollViewer.xaml",
            "TrackThumb.xaml",
            "TabItem.xaml"
        };

        /// <summary>
        /// Source.OriginalString of each theme dictionary merged since the last UnloadTheme.
        /// Strings are kept rather than instances, so lookup is by source text.
        /// </summary>
        private static readonly List<string> loadedResourceDictionaryList = new List<string>();
        /// <summary>
        /// Kept so UnloadValueConverters can remove the exact instance that was merged.
        /// </summary>
        private static ResourceDictionary valueConvertersResourceDictionary;

        internal static void LoadValueConverters()
        {
            try
            {
                // Pack URI into this assembly's ValueConverters folder, built from the assembly's
                // simple name at run time.
                var uri =
                    string.Format("pack://application:,,,/{0};component/ValueConverters/ValueConvertersDictionary.xaml",
                        Assembly.GetExecutingAssembly().GetName().Name);

                valueConvertersResourceDictionary = new ResourceDictionary();
                // Assigning Source loads and parses the XAML at once, so a missing or invalid file
                // throws here before anything is merged.
                valueConvertersResourceDictionary.Source = new Uri(uri);
                Application.Current.Resources.MergedDictionaries.Add(valueConvertersResourceDictionary);
            }
            catch (Exception ex)
            {
                // Logged through LogHelper, which drops the message if its logger has not been
                // set.
                LogHelper.Error("Cannot load value converters dictionary. {0}", ex.ToString());
            }
        }

        internal static void UnloadValueConverters()
        {
            // Does nothing if loading never created the dictionary; the field is not cleared after
            // removal.
            if (valueConvertersResourceDictionary != null)
            {


                Application.Current.Resources.MergedDictionaries.Remove(valueConvertersResourceDictionary);
            }
        }

        /// <summary>
        /// A null or empty folder leaves the current theme untouched. Otherwise the order matters:
        /// the old theme is removed first so dictionaries do not pile up, then defaults, then local
        /// files. Later merged dictionaries win on key lookup, so local files override defaults.
        /// </summary>
        internal static void LoadTheme(string themeFolder, INiceLogger logger)
        {
            if (string.IsNullOrEmpty(themeFolder))
            {
                return;
            }

            UnloadTheme(logger);
            LoadDefaultTheme();

            LoadLocalThemeFiles(themeFolder);
        }

        internal static void UnloadTheme(INiceLogger logger)
        {
            // Each recorded string is matched against the current merged dictionaries and the
            // first match is removed; a string with no match is skipped.
            foreach (string listDictionary in loadedResourceDictionaryList)
            {
                ResourceDictionary resourceDictionary = Application.Current.Resources.MergedDictionaries
                        .Where(r => r.Source.OriginalString == listDictionary)
                        .FirstOrDefault();

                if (resourceDictionary != null)
                {
                    try
                    {
                        Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                    }
                    catch (Exception ex)
                    {
                        // Removal errors are reported only when a logger was supplied; otherwise
                        // they are swallowed and the loop goes on.
                        if(logger!=null)
                        {
                            logger.Error(typeof(ThemeManager), ex);
                        }
                        
                    }
                }
            }

            // Cleared even if some removals failed, so a dictionary that could not be removed is
            // no longer tracked.
            loadedResourceDictionaryList.Clear();
        }

        private static void LoadDefaultTheme()
        {
           

            // Each file is loaded in its own try block, so one bad built-in file is logged and the
            // others still load.
            foreach (var defaultResource in defaultResourceDictionaryList)
            {
                try
                {
                    string uri = string.Format("pack://application:,,,/{0};component/Themes/{1}", Assembly.GetExecutingAssembly().GetName().Name, defaultResource);
                    var resourceDictionary = new ResourceDictionary { Source = new Uri(uri) };
                    if (resourceDictionary != null)
                    {
                        Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                        // For a pack URI, OriginalString is the string built above, and that is
                        // what UnloadTheme compares against.
                        loadedResourceDictionaryList.Add(resourceDictionary.Source.OriginalString);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Cannot load default resource dictionary from {0}. {1}", defaultResource, ex.ToString());
                }
            }

           
        }

        private static void LoadLocalThemeFiles(string folder)
        {
            try
            {
                // A missing folder is created, so a first run finds no local files and keeps only
                // the defaults.
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // A folder's files are applied before its subfolders, and each file's failure is
                // isolated. GetFiles gives no guaranteed order, so when two local files define the
                // same key, which one wins is not fixed.
                string[] themeFiles = Directory.GetFiles(folder, "*.xaml");

                foreach (string themeFile in themeFiles)
                {
                    try
                    {
                        ApplyThemeFile(themeFile);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Cannot load local themes from file {0}. {1}", themeFile, ex.ToString());
                    }
                }

                var directories = Directory.GetDirectories(folder);

                foreach (var directory in directories)
                {
                    // The recursion covers the whole tree; if listing a folder fails, the outer
                    // catch skips that folder and everything below it.
                    LoadLocalThemeFiles(directory);
                }

                // Runs once for every folder visited, after its subfolders. The reads search the
                // merged dictionaries, but each uppercased value is written into the application
                // dictionary itself. There it outranks every theme and UnloadTheme does not remove
                // it. A missing key reads as null, ToString throws, and the catch logs it, leaving
                // later keys unchanged.
                if (ConfigManager.Cfg.ControlPanelVersion == 2)
                {
                    // Overriding the default texts for V2 panel
                    Application.Current.Resources["ZoomInButtonContent"] =
                   Application.Current.Resources["ZoomInButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["ZoomOutButtonContent"] =
                        Application.Current.Resources["ZoomOutButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["GoUpButtonContent"] =
                        Application.Current.Resources["GoUpButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["GoBackButtonContent"] =
                        Application.Current.Resources["GoBackButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["GoHomeContent"] =
                        Application.Current.Resources["GoHomeContent"].ToString().ToUpper();
                    Application.Current.Resources["RefreshButtonContent"] =
                        Application.Current.Resources["RefreshButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["GoDownButtonContent"] =
                        Application.Current.Resources["GoDownButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["GoForwardButtonContent"] =
                        Application.Current.Resources["GoForwardButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["MinimizeButtonContent"] =
                        Application.Current.Resources["MinimizeButtonContent"].ToString().ToUpper();
                    Application.Current.Resources["ScreensaverButtonContent"] =
                        Application.Current.Resources["ScreensaverButtonContent"].ToString().ToUpper();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Cannot load local theme files. {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Loads one XAML file as a dictionary, sets panel layout keys from configuration, then
        /// merges it and records its source. HorizontalControlPanel is checked first and, when
        /// true, acts exactly like a bottom panel. Otherwise the lowercased KioskPanelPosition
        /// picks the branch. The panel size comes from the file's PanelSize if present, else a
        /// fixed GridLength of 253; the content takes the remaining star space. For example, "Left"
        /// with PanelSize gives FirstColumnWidth = PanelSize, SecondColumnWidth = 1*,
        /// ControlPanelPosition 0 and ContentPosition 1.
        /// </summary>
        [Revised(RevisionCondition.API_SOHOLD_CHANGE, Author.TN, "16-08-04")]
        private static void ApplyThemeFile(string themeFile)
        {
           

            // GetFullPath resolves a relative path against the current directory, so the Uri is
            // absolute and its OriginalString is that full path.
            var uri = new Uri(Path.GetFullPath(themeFile), UriKind.RelativeOrAbsolute);
            var resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = uri;

            if (ConfigManager.Cfg.HorizontalControlPanel)
            {
                // old theme directive, for boolean property to show the panel horizontally
                if (resourceDictionary.Contains("PanelSize"))
                {
                    // Copies the file's own PanelSize into the panel row key, replacing any
                    // SecondRowHeight the file set.
                    resourceDictionary["SecondRowHeight"] = resourceDictionary["PanelSize"];
                }
                else
                {
                    resourceDictionary.AddOrReplace("SecondRowHeight", new GridLength(253));
                }

                resourceDictionary.AddOrReplace("FirstRowHeight", new GridLength(1, GridUnitType.Star));
                resourceDictionary.AddOrReplace("ControlPanelPosition", 1);
                resourceDictionary.AddOrReplace("ContentPosition", 0);
            }
            else if (ConfigManager.Cfg.KioskPanelPosition.ToLower() == "bottom")
            {
                if (resourceDictionary.Contains("PanelSize"))
                {
                    resourceDictionary["SecondRowHeight"] = resourceDictionary["PanelSize"];
                }
                else
                {
                    resourceDictionary.AddOrReplace("SecondRowHeight", new GridLength(253));
                }

                resourceDictionary.AddOrReplace("FirstRowHeight", new GridLength(1, GridUnitType.Star));
                resourceDictionary.AddOrReplace("ControlPanelPosition", 1);
                resourceDictionary.AddOrReplace("ContentPosition", 0);
            }
            else if (ConfigManager.Cfg.KioskPanelPosition.ToLower() == "right")
            {
                if (resourceDictionary.Contains("PanelSize"))
                {
                    resourceDictionary["SecondColumnWidth"] = resourceDictionary["PanelSize"];
                }
                else
                {
                    resourceDictionary.AddOrReplace("SecondColumnWidth", new GridLength(253));
                }

                resourceDictionary.AddOrReplace("FirstColumnWidth", new GridLength(1, GridUnitType.Star));
                resourceDictionary.AddOrReplace("ControlPanelPosition", 1);
                resourceDictionary.AddOrReplace("ContentPosition", 0);
            }
            else if (ConfigManager.Cfg.KioskPanelPosition.ToLower() == "left")
            {
                if (resourceDictionary.Contains("PanelSize"))
                {
                    resourceDictionary["FirstColumnWidth"] = resourceDictionary["PanelSize"];
                }
                else
                {
                    resourceDictionary.AddOrReplace("FirstColumnWidth", new GridLength(253));
                }

                resourceDictionary.AddOrReplace("SecondColumnWidth", new GridLength(1, GridUnitType.Star));
                resourceDictionary.AddOrReplace("ControlPanelPosition", 0);
                resourceDictionary.AddOrReplace("ContentPosition", 1);
            }
            else if (ConfigManager.Cfg.KioskPanelPosition.ToLower() == "top")
            {
                if (resourceDictionary.Contains("PanelSize"))
                {
                    resourceDictionary["FirstRowHeight"] = resourceDictionary["PanelSize"];
                }
                else
                {
                    resourceDictionary.AddOrReplace("FirstRowHeight", new GridLength(253));
                }

                resourceDictionary.AddOrReplace("SecondRowHeight", new GridLength(1, GridUnitType.Star));
                resourceDictionary.AddOrReplace("ControlPanelPosition", 0);
                resourceDictionary.AddOrReplace("ContentPosition", 1);
            }
            else
            {
                // Any other position, including an empty one, gives the panel row zero height, so
                // only the content shows.
                resourceDictionary.AddOrReplace("FirstRowHeight", new GridLength(1, GridUnitType.Star));
                resourceDictionary.AddOrReplace("SecondRowHeight", new GridLength(0));
                resourceDictionary.AddOrReplace("ControlPanelPosition", 1);
                resourceDictionary.AddOrReplace("ContentPosition", 0);
            }
            
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            // Recorded after merging so UnloadTheme can find this dictionary by its path.
            loadedResourceDictionaryList.Add(resourceDictionary.Source.OriginalString);
        }
    }
}
