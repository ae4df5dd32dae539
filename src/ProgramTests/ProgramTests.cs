using System;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace ProgramTests {
    // Starts the built programs with mono from their own bin/Debug, as the README does.
    // Both write TestHarness/Results/Results.txt, so these tests run one at a time.
    [TestClass()]
    public class ProgramTests {
        static readonly string src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

        static string RunMono(string folder, string exe) {
            var info = new ProcessStartInfo("mono", exe) { WorkingDirectory = folder, RedirectStandardOutput = true };
            using (Process p = Process.Start(info)) {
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
            File.Delete(results);

            string output = RunMono(Path.Combine(src, "TestHarness/bin/Debug"), "TestHarness.exe");

            Assert.AreEqual("Begin test run\nNum pass = 10\nNum fail = 0\nEnd test run\n", output);
            StringAssert.StartsWith(File.ReadAllLines(results)[0], "10,0,");
        }
    }
}
