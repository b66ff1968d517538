/*
 * Drives Program.Main end to end against the device-update library. Each test writes one phone
 * line into a temporary file that the library reads through DEVICEUPDATE_DEVICES, feeds typed
 * answers through redirected console input, and captures console output. Assertions parse that
 * output for completed package names and read the file back to check the phone's new OS version.
 */
namespace TaltaLia.Updater.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Xunit;

    // All tests share the console and DEVICEUPDATE_DEVICES, so they stay in this one class and run one at a time.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so phone files never leak between tests; Dispose
        /// deletes it recursively.
        /// </summary>
        readonly DirectoryInfo folder = Directory.CreateTempSubdirectory();
        string Phones => Path.Combine(folder.FullName, "phones.txt");

        public ProgramTests() => Environment.SetEnvironmentVariable("DEVICEUPDATE_DEVICES", Phones);

        public void Dispose() => folder.Delete(true);

        string Run(string answers, string phone)
        {
            // Overwrites the file with exactly one phone, so only that phone is acquired and
            // updated.
            File.WriteAllText(Phones, phone + "\n");
            var output = new StringWriter();
            // Input and output must be redirected before Main runs, because its prompts read and
            // write the console directly.
            Console.SetIn(new StringReader(answers));
            Console.SetOut(output);
            Program.Main(new string[0]);
            return output.ToString();
        }

        /// <summary>
        /// Gives "from-to language" for each completed package, e.g.
        /// "diff-7.0.7008.0-7.0.7355.0-armv7-retail-microsoft.lang_0409.pks_x.cab: Completed"
        /// becomes "7.0.7008.0-7.0.7355.0 lang_0409."; a package with no language leaves a trailing
        /// space.
        /// </summary>
        static string[] Installed(string output) =>
            Regex.Matches(output, @"diff-(\S+?)-armv7-retail-microsoft\.(\S*?)pks_\w+\.cab: Completed")
                 .Select(match => match.Groups[1].Value + " " + match.Groups[2].Value).ToArray();

        [Fact]
        public void StartClosesZune()
        {
            var zune = Path.Combine(folder.FullName, "Zune");
            // A copy of sleep named Zune gives a live process with that name, which the run is
            // expected to end within five seconds.
            File.Copy("/bin/sleep", zune);
            using var process = Process.Start(zune, "60");

            Run("0\n", "phone 07.00.07390.00");

            Assert.True(process.WaitForExit(5000));
        }

        [Fact]
        public void PromptAsksAgainUntilAShownNumber()
        {
            // "abc" fails integer parsing and 6 is out of range, so the prompt appears three times
            // before 2 is accepted.
            var output = Run("abc\n6\n2\n", "phone 07.00.07008.00");

            Assert.Contains("Failed, try typing an Int next time", output);
            Assert.Contains("Fail, you need to pick a number shown!", output);
            Assert.Equal(3, Regex.Matches(output, "Please select a language French : 2").Count);
            Assert.All(Installed(output).Where(package => package.Contains("lang_")), package => Assert.EndsWith("lang_040c.", package));
        }

        [Fact]
        public void PhoneOn7004GetsOnlyThe7008Package()
        {
            var output = Run("0\n", "phone 07.00.07004.00");

            Assert.Contains("pre-Nodo", output);
            Assert.Equal(new[] { "7.0.7004.0-7.0.7008.0 " }, Installed(output));
            Assert.Contains("Please restart the app to update to NoDo", output);
            // The stub writes the version back zero-padded, so 7.0.7008.0 becomes 07.00.07008.00.
            Assert.Equal("phone 07.00.07008.00", File.ReadAllText(Phones).Trim());
        }

        [Fact]
        public void PhoneOn7008GetsNoDoInVersionOrder()
        {
            var output = Run("0\n", "phone 07.00.07008.00");

            Assert.Contains("Updating you to NoDo", output);
            Assert.Equal(new[]
                {
                    "7.0.7008.0-7.0.7355.0 lang_0409.", "7.0.7008.0-7.0.7355.0 ",
                    "7.0.7355.0-7.0.7389.0 lang_0409.", "7.0.7355.0-7.0.7389.0 ",
                    "7.0.7389.0-7.0.7390.0 lang_0409.", "7.0.7389.0-7.0.7390.0 "
                }, Installed(output));
            Assert.Equal("phone 07.00.07390.00", File.ReadAllText(Phones).Trim());
        }

        [Fact]
        public void ProgressShowsEachStep()
        {
            var output = Run("0\n", "phone 07.00.07004.00");
            var name = Regex.Escape("diff-7.0.7004.0-7.0.7008.0-armv7-retail-microsoft.pks_fe49cc6a5f39389728a769f9013dcd491bd65168.cab");

            // Each package step prints its name, then carriage-return percentage lines, then a
            // completion line overwriting them.
            Assert.Matches($"\r{name}\\.\n(\r{name}: \\d+% +\n)+\r{name}: Completed in [\\d.]+ seconds", output);
            Assert.Matches("\\.\n\\.\n\r.+: Completed in", output);
        }

        [Fact]
        public void NoDoPhoneAndMissingLanguageAreLeftAlone()
        {
            var output = Run("0\n", "phone 07.00.07390.00");

            Assert.DoesNotContain("Completed", output);
            Assert.Equal("phone 07.00.07390.00", File.ReadAllText(Phones).Trim());

            var console = new StringWriter();
            Console.SetOut(console);
            // Called again with the phone already on 7390, it reports there is nothing to install.
            new Updater().DoUpdate();
            Assert.Contains("it appears you've already got it", console.ToString());
        }
    }
}
