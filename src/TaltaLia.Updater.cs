namespace TaltaLia.Updater
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Security.Permissions;
    using Microsoft.WindowsMobile.DeviceUpdate;
    using System.Collections.Generic;

    public class Language
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string MUI { get; set; }
    }
    namespace Properties
    {
        [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
        internal sealed class Settings : ApplicationSettingsBase
        {
            private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

            public static Settings Default
            {
                get => 
                    defaultInstance;
            }
        }

        [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
        internal class Resources
        {
            private static ResourceManager resourceMan;
            private static CultureInfo resourceCulture;

            internal Resources()
            {
            }

            [EditorBrowsable(EditorBrowsableState.Advanced)]
            internal static ResourceManager ResourceManager
            {
                get
                {
                    if (object.ReferenceEquals(resourceMan, null))
                    {
                        resourceMan = new ResourceManager("TaltaLia.Updater.Properties.Resources", typeof(Resources).Assembly);
                    }
                    return resourceMan;
                }
            }

            [EditorBrowsable(EditorBrowsableState.Advanced)]
            internal static CultureInfo Culture
            {
                get => 
                    resourceCulture;
                set => 
                    resourceCulture = value;
            }
        }
    }
}
namespace TaltaLia.Updater
{
    using TaltaLia.Updater.Properties;
    using Microsoft.WindowsMobile.DeviceUpdate;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal class Program
    {
        public static void Main(string[] args)
        {
            KillZune();
            Updater u = new Updater();
            u.SelectedLanguage = u.Languages[PrintLanguage(u)];
            u.DoUpdate();
        }

        static void KillZune()
        {
            Process[] zunes = Process.GetProcessesByName("Zune");
            if (zunes != null && zunes.Length > 0)
            {
                foreach (var zune in zunes)
                {
                    zune.Kill();
                }
            }
        }

        static int PrintLanguage(Updater updater)
        {
            int id = 0;
            int count = 0;
            updater.Languages.ForEach(language =>
                                          {
                                              Console.WriteLine("Please select a language {0} : {1}", language.Name,
                                                                count++);
                                          });
            Console.Write("\nSelected Language : ");
            var value = Console.ReadLine();
            if (value == null)
            {
                Console.WriteLine("\nYou probably should pick a language first\n");
                Environment.Exit(1);
            }
            else if (Int32.TryParse(value, out id))
            {
                if (id < 0 || id >= updater.Languages.Count)
                {
                    Console.WriteLine("\nFail, you need to pick a number shown!\n");
                    id = PrintLanguage(updater);
                }
            }
            else
            {
                Console.WriteLine("\nFailed, try typing an Int next time\n");
                id = PrintLanguage(updater);
            }
            return id;
        }
    }

    public class Updater
    {
        IDeviceManager manager;
        private int _progressCount;
        private bool _canUpdate;
        private Language selectedLanguage;
        public int ProgressCount { get { return _progressCount; } set {_progressCount = value;} }

        public List<string> Progress { get; set; }
        public List<Language> Languages { get; set; }
        public bool CanUpdate { get { return _canUpdate; } set { _canUpdate = value; } }
        public Language SelectedLanguage { get { return selectedLanguage; } set { selectedLanguage = value; CanUpdate = true; } }

        public Updater()
        {
            Languages = new List<Language>();
            Progress = new List<string>();
            Languages.Add(new Language() { ID = 1, MUI = "0409", Name = "English (United States)" });
            Languages.Add(new Language() { ID = 2, MUI = "0809", Name = "English (United Kingdom)" });
            Languages.Add(new Language() { ID = 3, MUI = "040c", Name = "French" });
            Languages.Add(new Language() { ID = 4, MUI = "0410", Name = "Italian" });
            Languages.Add(new Language() { ID = 5, MUI = "0c0a", Name = "Spanish" });
            Languages.Add(new Language() { ID = 6, MUI = "0407", Name = "German" });
        }

        readonly Stopwatch actionTimer = new Stopwatch();
        int lastStep = -1;

        List<string> osUpdates =
            new List<string>()
                {"http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7389.0-7.0.7390.0-armv7-retail-microsoft.pks_669700d5014b3a9c73fe81390281620ca29d0675.cab",
                 "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/01/diff-7.0.7355.0-7.0.7389.0-armv7-retail-microsoft.pks_35616816bdd0b9c08e39cdbab9fc9f7bfafec5ac.cab",
                 "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.pks_7fea4585c1275be10e4c06adffb3c4e42372f7d2.cab"};

        List<string> languageUpdates =
            new List<string>()
                {
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.lang_0407.pks_4c77b51d9ae1114f3a0d5aeb47adc5e781fec04b.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.lang_0409.pks_65fe09539f02edc8e1d44609fb537b87613063ea.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.lang_040c.pks_e0c4e50429486eeb100752c0c956cda8b98e02de.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.lang_0410.pks_4a27af7e5f1baf3243b6220419aa1cd1ebe43958.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.lang_0809.pks_b1006360c74695b323988cdee3aafd608d469693.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.lang_0c0a.pks_7871a8595b50c7bb32443fad4df7f735d6b7c04f.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/01/diff-7.0.7355.0-7.0.7389.0-armv7-retail-microsoft.lang_0407.pks_464df1a0972db2c7028d53d6465cdc5ec0192b84.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/01/diff-7.0.7355.0-7.0.7389.0-armv7-retail-microsoft.lang_0409.pks_0cdfd833159cd10036e6025ec1db784dd712b2f4.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/01/diff-7.0.7355.0-7.0.7389.0-armv7-retail-microsoft.lang_040c.pks_f6cc1ff8991c0f113aff142af3f78cfd6a203529.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/01/diff-7.0.7355.0-7.0.7389.0-armv7-retail-microsoft.lang_0410.pks_e041d85cc2c49c20aecce9428339f411d4e837e2.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/01/diff-7.0.7355.0-7.0.7389.0-armv7-retail-microsoft.lang_0809.pks_83b3967ab7eacd863245811ae0b762f242f4dbd7.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/01/diff-7.0.7355.0-7.0.7389.0-armv7-retail-microsoft.lang_0c0a.pks_02ec89c1f4b7495915204f0751873121f68b009e.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7389.0-7.0.7390.0-armv7-retail-microsoft.lang_0407.pks_cabe462db180b214e380969a82252923c8fbbb2e.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7389.0-7.0.7390.0-armv7-retail-microsoft.lang_0409.pks_b4e3f25a79cfd5514895169ba167d9bd0cdb135d.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7389.0-7.0.7390.0-armv7-retail-microsoft.lang_040c.pks_96edbca5e0b6285ccd8d841bb12531d38b57fd46.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7389.0-7.0.7390.0-armv7-retail-microsoft.lang_0410.pks_488bc339318e5530b2c67d022d79c0212674b6a8.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7389.0-7.0.7390.0-armv7-retail-microsoft.lang_0809.pks_6dc73e33c46694ee7316fa60740fb1b64d80e37c.cab",
                    "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/03/diff-7.0.7389.0-7.0.7390.0-armv7-retail-microsoft.lang_0c0a.pks_1a3cd8ee2df1f3988c1347badcd3bedeb373014b.cab"
                };

        internal void DoUpdate()
        {
            if (SelectedLanguage != null)
            {
                manager = DeviceManager.Instance;

                IDeviceInfo[] connections = manager.GetConnectedDeviceInfo();
                foreach (IDeviceInfo conn in connections)
                {
                    string uniqueId = conn.UniqueIdentifier;
                    IDevice device = manager.AcquireDevice(uniqueId);
                    try
                    {
                        if (device.DeviceInfo.OSVersion.StartsWith("07.00.07004"))
                        {
                            Console.WriteLine("pre-Nodo");
                            device.Update(new[] { "http://download.windowsupdate.com/msdownload/update/software/dflt/2011/02/diff-7.0.7004.0-7.0.7008.0-armv7-retail-microsoft.pks_fe49cc6a5f39389728a769f9013dcd491bd65168.cab" }, UpdateType.OSComponentsOnly, HandleProgress, null);
                            Console.WriteLine("Please restart the app to update to NoDo");
                        }
                        else if (device.DeviceInfo.OSVersion.StartsWith("07.00.07008"))
                        {
                            Console.WriteLine("Updating you to NoDo");

                            var mui = SelectedLanguage.MUI;
                            var filesToBeInstalled = osUpdates.ToList();
                            filesToBeInstalled.AddRange(languageUpdates.Where(tmpUpdate => tmpUpdate.Contains(string.Format("lang_{0}.pks", mui))).ToList());
                            filesToBeInstalled.Sort((a, b) => string.Compare(a.Substring(87), b.Substring(87)));

                            device.Update(filesToBeInstalled.ToArray(), UpdateType.OSComponentsOnly, HandleProgress, null);
                        }
                    }
                    finally
                    {
                        manager.ReleaseDevice(device);
                    }
                }
            }
            else
            {
                Console.WriteLine(
                    "You cannot update to NoDo, it appears you've already got it.  Email Alex if you have any issues");
            }
        }

        void HandleProgress(IUpdateProgress eventArgs)
        {
            if (!eventArgs.CurrentStep.StepCompleted)
            {
                if (lastStep == eventArgs.CurrentStep.StepNumber)
                {
                    if (eventArgs.CurrentStep.PercentageAvailable)
                        Console.WriteLine("\r{0}: {1}%                       ", eventArgs.CurrentStep.Name, eventArgs.CurrentStep.Percentage);
                    else
                    {
                        if (ProgressCount % 15 == 0)
                        {
                            Console.WriteLine(".");
                        }
                        ProgressCount++;
                    }
                }
                else
                {
                    lastStep = eventArgs.CurrentStep.StepNumber;
                    actionTimer.Reset();
                    actionTimer.Start();
                    ProgressCount = 0;
                    Console.WriteLine("\r{0}.", eventArgs.CurrentStep.Name);
                }
            } else
            {
                actionTimer.Stop();
                Console.WriteLine("\r{0}: Completed in {1} seconds            ", eventArgs.CurrentStep.Name,
                                  Math.Round(actionTimer.Elapsed.TotalSeconds, 2));
            }
        }
    }
}
