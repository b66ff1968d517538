// Stand-in for the phone update library Microsoft.WindowsMobile.DeviceUpdate, which no registry serves.
// It talks to no phone and downloads nothing. The connected phones are the lines "<unique id> <OS version>"
// of the text file named by the environment variable DEVICEUPDATE_DEVICES; Update reports each package as
// a step, then a restart step, and writes the phone's new OS version back to that file.
namespace Microsoft.WindowsMobile.DeviceUpdate
{
    using System;
    using System.IO;
    using System.Linq;

    public enum UpdateType { OSComponentsOnly }

    public interface IDeviceInfo
    {
        string UniqueIdentifier { get; }
        string OSVersion { get; }
    }

    public interface IDevice
    {
        IDeviceInfo DeviceInfo { get; }
        void Update(string[] packages, UpdateType type, Action<IUpdateProgress> progress, object state);
    }

    public interface IDeviceManager
    {
        IDeviceInfo[] GetConnectedDeviceInfo();
        IDevice AcquireDevice(string uniqueId);
        void ReleaseDevice(IDevice device);
    }

    public interface IUpdateProgress
    {
        UpdateStep CurrentStep { get; }
    }

    public class UpdateStep
    {
        public int StepNumber { get; set; }
        public string Name { get; set; }
        public bool StepCompleted { get; set; }
        public bool PercentageAvailable { get; set; }
        public int Percentage { get; set; }
    }

    public class DeviceManager : IDeviceManager
    {
        public static IDeviceManager Instance { get; } = new DeviceManager();

        internal static string DevicesFile => Environment.GetEnvironmentVariable("DEVICEUPDATE_DEVICES");

        public IDeviceInfo[] GetConnectedDeviceInfo()
        {
            if (DevicesFile == null || !File.Exists(DevicesFile))
                return new IDeviceInfo[0];
            return File.ReadAllLines(DevicesFile)
                       .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                       .Where(parts => parts.Length == 2)
                       .Select(parts => new Phone { UniqueIdentifier = parts[0], OSVersion = parts[1] })
                       .ToArray();
        }

        public IDevice AcquireDevice(string uniqueId) =>
            GetConnectedDeviceInfo().Cast<Phone>().First(phone => phone.UniqueIdentifier == uniqueId);

        public void ReleaseDevice(IDevice device)
        {
        }
    }

    class Phone : IDeviceInfo, IDevice, IUpdateProgress
    {
        public string UniqueIdentifier { get; set; }
        public string OSVersion { get; set; }
        public IDeviceInfo DeviceInfo => this;
        public UpdateStep CurrentStep { get; private set; }

        public void Update(string[] packages, UpdateType type, Action<IUpdateProgress> progress, object state)
        {
            var names = packages.Select(package => package.Substring(package.LastIndexOf('/') + 1)).ToArray();
            int number = 0;
            foreach (var name in names)
                Report(progress, new UpdateStep { StepNumber = ++number, Name = name, PercentageAvailable = true }, 4);
            Report(progress, new UpdateStep { StepNumber = ++number, Name = "Restarting the phone" }, 30);
            if (names.Length == 0)
                return;

            // "diff-7.0.7008.0-7.0.7355.0-armv7-..." ends on 7.0.7355.0, written as 07.00.07355.00
            var target = names.Last().Split('-')[2].Split('.');
            OSVersion = string.Join(".", target.Select((part, i) => int.Parse(part).ToString(i == 2 ? "D5" : "D2")));
            File.WriteAllLines(DeviceManager.DevicesFile, File.ReadAllLines(DeviceManager.DevicesFile)
                .Select(line => line.Split(' ')[0] == UniqueIdentifier ? UniqueIdentifier + " " + OSVersion : line));
        }

        // Reports the step's start, then the given number of further reports (percentages up to 100), then its completion.
        void Report(Action<IUpdateProgress> progress, UpdateStep step, int reports)
        {
            CurrentStep = step;
            for (int i = 0; i <= reports; i++)
            {
                step.Percentage = step.PercentageAvailable ? 100 * i / reports : 0;
                progress(this);
            }
            step.StepCompleted = true;
            progress(this);
        }
    }
}
