/*
 * Integration tests that launch the built TestHarness.exe and MutateAnalysis.exe under mono as
 * child processes. They check the programs' console output, the results file and the library DLL
 * that MutateAnalysis leaves in the harness folder. Every path is built from src, the source root
 * found relative to the test binaries. One test assembles a modified library into a private copy
 * of the kit with ildasm and ilasm. Another runs MutateAnalysis alone in an empty nested folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace ProgramTests {
    // Starts the built programs with mono from their own bin/Debug, as the README does.
    // Both write TestHarness/Results/Results.txt, so these tests run one at a time.
    [TestClass()]
    public class ProgramTests {
        /// <summary>
        /// Four folders up from the test assembly's output folder, which assumes the test binaries
        /// sit exactly four levels below the source root.
        /// </summary>
        static readonly string src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

        /// <summary>
        /// The working directory is set to folder so each program resolves its relative paths from
        /// there; only stdout is captured, so stderr text is never compared.
        /// </summary>
        static string RunMono(string folder, string exe) {
            var info = new ProcessStartInfo("mono", exe) { WorkingDirectory = folder, RedirectStandardOutput = true };
            using (Process p = Process.Start(info)) {
                // Reading to the end before WaitForExit keeps a full stdout pipe from blocking the
                // child and hanging the wait.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [TestMethod()]
        public void TestHarnessRunsTheCasesAndWritesResults() {
            // a MutateAnalysis run leaves its last mutant there: start from the original, as it does
            File.Copy(Path.Combine(src, "LibUnderTest/bin/Debug/LibUnderTest.dll"),
                      Path.Combine(src, "TestHarness/bin/Debug/LibUnderTest.dll"), true);
            string results = Path.Combine(src, "TestHarness/Results/Results.txt");
            // Deleting first ensures the check below reads a file this run wrote, not one left by
            // an earlier run.
            File.Delete(results);

            string output = RunMono(Path.Combine(src, "TestHarness/bin/Debug"), "TestHarness.exe");

            // Exact comparison with LF endings, so any extra line or CRLF output fails.
            Assert.AreEqual("Begin test run\nNum pass = 10\nNum fail = 0\nEnd test run\n", output);
            // StringAssert.StartsWith takes the value first: the first line must begin with the
            // pass and fail counts 10 and 0.
            StringAssert.StartsWith(File.ReadAllLines(results)[0], "10,0,");
        }

        [TestMethod()]
        public void MutateAnalysisFlipsTheBranchAndReportsTheSurvivingMutant() {
            string output = RunMono(Path.Combine(src, "MutateAnalysis/bin/Debug"), "MutateAnalysis.exe");

            // Each fragment is checked on its own, so their order in the output is not tested; the
            // misspelled alert text must match as written.
            foreach (string line in new[] {
                "Baseline number pass, fail = 10 0", "found 1 potential mutations",
                "Changing instruction 'ble' to 'bgt'", "Operation completed successfully",
                "Mutated number pass, fail = 10 0", "** ALERT: Mutation did not creates failure(s) **",
                "** Likely that test suite misses this code path **",
                "alpha power: 0\n", "beta  power: 0\n", "\nDone\n" })
                StringAssert.Contains(output, line);

            // the mutant left for the harness takes the else branch when a > b
            Assembly mutant = Assembly.LoadFile(Path.Combine(src, "TestHarness/bin/Debug/LibUnderTest.dll"));
            dynamic utility = Activator.CreateInstance(mutant.GetType("LibUnderTest.Utility"));
            // With a = 6 > b = 2, the mutant takes the else branch, so the result expected is 3.
            Assert.AreEqual(3, utility.Max(6, 2, 3));
        }

        [TestMethod()]
        public void MutateAnalysisCountsAnUnsignedBranchOnce() {
            // the kit side by side in a folder of its own, with the branch in Max made unsigned
            string kit = Path.Combine(AppContext.BaseDirectory, "unsigned");
            // Copies keep the same relative layout as under src, so the programs find their tools
            // and each other at the paths they use there.
            foreach (string file in new[] { "TestHarness/bin/Debug/TestHarness.exe",
                "MutateAnalysis/bin/Debug/MutateAnalysis.exe", "MutateAnalysis/ildasm.exe", "MutateAnalysis/ilasm.exe" }) {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(kit, file)));
                File.Copy(Path.Combine(src, file), Path.Combine(kit, file), true);
            }
            Directory.CreateDirectory(Path.Combine(kit, "TestHarness/Results"));
            Directory.CreateDirectory(Path.Combine(kit, "LibUnderTest/bin/Debug"));
            string asm = Path.Combine(kit, "Max.asm");
            // Disassembles the original library to IL text.
            using (Process p = Process.Start(Path.Combine(kit, "MutateAnalysis/ildasm.exe"),
                Path.Combine(src, "LibUnderTest/bin/Debug/LibUnderTest.dll") + " -OUT=" + asm))
                p.WaitForExit();
            // Replaces every short signed branch with its unsigned short form.
            File.WriteAllText(asm, File.ReadAllText(asm).Replace("ble.s", "ble.un.s"));
            using (Process p = Process.Start(Path.Combine(kit, "MutateAnalysis/ilasm.exe"),
                asm + " -DLL -OUTPUT=" + Path.Combine(kit, "LibUnderTest/bin/Debug/LibUnderTest.dll")))
                p.WaitForExit();

            string output = RunMono(Path.Combine(kit, "MutateAnalysis/bin/Debug"), "MutateAnalysis.exe");

            // Still exactly one candidate, so the unsigned opcode must not also be counted as the
            // signed one.
            StringAssert.Contains(output, "found 1 potential mutations");
            // The reported opcode names omit the short-form suffix.
            StringAssert.Contains(output, "Changing instruction 'ble.un' to 'bgt.un'");
        }

        [TestMethod()]
        public void MutateAnalysisStopsWithFatalWhenTheLibraryIsMissing() {
            // A deep folder with no library beside it, so the program's relative lookups find
            // nothing.
            string folder = Path.Combine(AppContext.BaseDirectory, "empty/a/b/c");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(src, "MutateAnalysis/bin/Debug/MutateAnalysis.exe"),
                      Path.Combine(folder, "MutateAnalysis.exe"), true);

            string output = RunMono(folder, "MutateAnalysis.exe");

            // Trim drops the trailing newline, so the last element is the final printed line, not
            // an empty string.
            string[] lines = output.Trim().Split('\n');
            StringAssert.StartsWith(lines[lines.Length - 1], "Fatal: ");
        }
    }
}
