using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace MutateAnalysis
{
  class MutationAnalyzer
  {
    /// <summary>
    /// Parallel to brComplements: entry i is replaced by brComplements[i], so both arrays must keep
    /// the same length and order.
    /// </summary>
    static private string[] brInstructions =
      { "beq", "bge", "bge.un", "bgt", "bgt.un", "ble", "ble.un", "blt", "blt.un", "bne.un" };
    /// <summary>
    /// Each entry is the logical negation of the same index in brInstructions, e.g. "ble" becomes
    /// "bgt" and "bne.un" becomes "beq".
    /// </summary>
    static private string[] brComplements =
      { "bne.un", "blt", "blt.un", "ble", "ble.un", "bgt", "bgt.un", "bge", "bge.un", "beq" };

    
    [STAThread]
    static void Main(string[] args)
    {
      /* Entry into MutateAnalysis */

      try
      {
        // Assumes all code under test in one and only one DLL: "LibUnderTest"
        // will work with dll contained within an .exe, too (but is a kludge)

        // Assumes that all test cases are contained within a .exe with a single entry point:
        // "TestHarness"
        // produces a file "Results.txt" with an entry "integer, integer" that is in the form
        // numTestCases pass, numTestCases fail

        Console.WriteLine("\nBeginning mutation analysis of: LibUnderTest.dll");

        Console.WriteLine("\nCopying original DLL under test into test harness folder");
        // Overwrites whatever DLL the harness folder holds, since a previous run leaves its last
        // mutant there; a missing source file throws and ends the run with "Fatal:".
        File.Copy(@"../../../LibUnderTest/bin/Debug/LibUnderTest.dll", 
                  @"../../../TestHarness/bin/Debug/LibUnderTest.dll", true);
        Thread.Sleep(2000); // milliseconds

        Console.WriteLine("\nRunning test suite on original DLL under test");
        // The harness inherits this working directory, so its own "../../../TestHarness/Results"
        // path resolves to the same file read below.
        Process p0 = Process.Start(@"../../../TestHarness/bin/Debug/TestHarness.exe");
        p0.WaitForExit();
        p0.Close();
        Thread.Sleep(2000);

        Console.WriteLine("Reading baseline results of test run against original DLL");
        FileStream fs0 = new FileStream(@"../../../TestHarness/Results/Results.txt", FileMode.Open);
        StreamReader sr0 = new StreamReader(fs0);
        string str0 = sr0.ReadLine();  // Assumes format: number pass,number fail
        sr0.Close();
        fs0.Close();

        // Note: depends on a baseline that has no failures ("baseline" must be correct)
        int intPass = int.Parse(str0.Split(',')[0]);
        // The line is "pass,fail,time"; only the first two fields are used, so "10,0,..." gives 10
        // and 0. An empty file makes str0 null and throws.
        int intFail = int.Parse(str0.Split(',')[1]);
        Console.WriteLine("Baseline number pass, fail = " + intPass + " " + intFail);
        // Only a warning: mutants are judged against this fail count, not against zero.
        if (intFail > 0)
          Console.WriteLine("** Warning: baseline should not contain test case failures **");

        Console.WriteLine("\nCreating file 'LibUnderTest.asm' from original DLL");
        // Disassembles the copy just placed in the harness folder, which is still the original at
        // this point.
        Process p1 = Process.Start(
          @"../../ildasm.exe", 
          @"../../../TestHarness/bin/Debug/LibUnderTest.dll -OUT=../../LibUnderTest.asm");
        p1.WaitForExit();
        p1.Close();
        Thread.Sleep(2000);

        Console.WriteLine("Reading file 'LibUnderTest.asm' into memory");
        FileStream fs1 = new FileStream(@"../../LibUnderTest.asm", FileMode.Open);
        StreamReader sr1 = new StreamReader(fs1);
        ArrayList alAsm = new ArrayList();
        string strLine;
        while ((strLine=sr1.ReadLine()) != null)
          alAsm.Add(strLine);
        sr1.Close();
        fs1.Close();

        // Collect all instructions that could potentially mutate the test suite
        // (will mutate only certain instructions)
        Console.Write("Analyzing original DLL for potential mutations . . ");
        ArrayList alPotentialMutants = new ArrayList();
        // Branches found before any ".method" line are reported under this name.
        const string strNonMethod = "unknown";
        string strCurMethod = strNonMethod;
        for (int i = 0; i < alAsm.Count; i++)
        {
          string curLine = (string)alAsm[i];

          // remember last method name in case any conditional branch mutations found
          if (curLine.IndexOf(".method") >= 0)
            strCurMethod = alAsm[i + 1].ToString().Trim();

          // conditional branch mutations
          for (int j = 0; j < brInstructions.Length; j++)
          {
            // The ".un" exclusion stops "ble" from also matching "ble.un"; the short forms still
            // match, e.g. ":  ble.s", ":  ble.un.s". Each branch line therefore yields exactly one
            // entry.
            if (curLine.IndexOf(":  " + brInstructions[j]) >= 0 &&
                curLine.IndexOf(":  " + brInstructions[j] + ".un") < 0) // "needs" exactly 2 spaces between "lbl_xx:" and the instruction
            {
              Info newInfo = new Info(i, strCurMethod, brInstructions[j]);
              alPotentialMutants.Add(newInfo);
            }
          }
          
        } // end collecting all instructions that could potentially mutate the test suite

        // Line numbers printed below are zero-based indexes into alAsm.
        Console.WriteLine(" . . found " + alPotentialMutants.Count + " potential mutations");
        for (int i = 0; i < alPotentialMutants.Count; i++)
        {
          Info curInfo = (Info)alPotentialMutants[i];
          Console.WriteLine("On line " + curInfo.lineNum + " inside method " +
            curInfo.method + " found mutatable instruction '" + curInfo.instruction + "'");
        }


        // Begin main loop of creating mutant and seeing how well test suite works
        Console.WriteLine("\nBeginning main mutation loop");
        ArrayList alMutatedAsm = null;
        int iSumPass = 0;
        int iSumFail = 0;
        int iMutantsCaught = 0;
        for (int n = 0; n < alPotentialMutants.Count; n++)
        {
          Console.WriteLine("------------------------");

          // A fresh copy per mutant, so every mutated file differs from the original in exactly
          // one line.
          alMutatedAsm = new ArrayList();
          Info curInfo = (Info)alPotentialMutants[n];
          int lineNum = curInfo.lineNum;
          string instruction = curInfo.instruction;

          // deep-copy original .asm to mutated .asm
          for (int i = 0; i < alAsm.Count; i++)
          {
            alMutatedAsm.Add(alAsm[i]);
          }

          // perform the mutation of one instruction at line lineNum of mutated arraylist
          string curLine = (string)alAsm[lineNum];
          // Only the opcode stem changes and any suffix stays, e.g. "ble.s IL_0010" becomes "bgt.s
          // IL_0010".
          string mutatedLine = curLine.Replace(instruction, mutatedInstruction(instruction));
          alMutatedAsm[lineNum] = mutatedLine;

          Console.WriteLine("Changing instruction '" + instruction + "' to '" +
            mutatedInstruction(instruction) + "' at line " + lineNum);
          Console.WriteLine("Creating external mutated asm file 'LibUnderTestMutated.asm'");
          FileStream fs2 = new FileStream(@"../../LibUnderTestMutated.asm", FileMode.Create);
          StreamWriter sw2 = new StreamWriter(fs2);
          for (int i = 0; i < alMutatedAsm.Count; i++)
          {
            sw2.WriteLine(alMutatedAsm[i]);
          }
          sw2.Close();
          fs2.Close();

          Thread.Sleep(2000); // milliseconds

          Console.WriteLine("Building mutated 'LibUnderTest.dll' from file 'LibUnderTestMutated.asm'");
          // Writes over the DLL the harness loads, so after the loop the harness folder holds the
          // last mutant.
          Process p2 = Process.Start(@"../../ilasm.exe",
            @"../../LibUnderTestMutated.asm -OUTPUT=../../../TestHarness/bin/Debug/LibUnderTest.dll -DLL");
          p2.WaitForExit();
          p2.Close();
          Thread.Sleep(2000); // milliseconds

          Console.WriteLine("Running test suite against mutated DLL");
          p0 = Process.Start(@"../../../TestHarness/bin/Debug/TestHarness.exe");
          p0.WaitForExit();
          p0.Close();
          Thread.Sleep(2000); // milliseconds

          Console.WriteLine("Reading test run results against mutated DLL");
          fs0 = new FileStream(@"../../../TestHarness/Results/Results.txt", FileMode.Open);
          sr0 = new StreamReader(fs0);
          str0 = sr0.ReadLine();  // Assumes format: number pass,number fail
          sr0.Close();
          fs0.Close();

          int iNumPass = int.Parse(str0.Split(',')[0]);
          int iNumFail = int.Parse(str0.Split(',')[1]);
          Console.WriteLine("Mutated number pass, fail = " + iNumPass + " " + iNumFail);

          // A mutant counts as surviving when the pass count is unchanged from the baseline.
          if (iNumPass == intPass)
          {
            Console.WriteLine("\n** ALERT: Mutation did not creates failure(s) **");
            Console.WriteLine("** Likely that test suite misses this code path **");
          }

          iSumPass += iNumPass;
          iSumFail += iNumFail;
          // Caught only when failures rise above the baseline count, so a nonzero baseline does
          // not count as catches.
          if (iNumFail > intFail)
            iMutantsCaught++;

        } // all tests for all mutants completed
        Console.WriteLine("------------------------");

        // alpha = caught / mutants, e.g. 3 of 4 gives 0.75; beta = all failures / all results,
        // e.g. fails 4 and 0 over two 10-case runs gives 4/20 = 0.2. With no mutants both divide
        // zero by zero and give NaN.
        double alpha_power = (double)iMutantsCaught / alPotentialMutants.Count;
        double beta_power  = (double)iSumFail / (iSumFail + iSumPass);
        Console.WriteLine("\nTest Suite relative mutation alpha power: {0:0.##}", alpha_power);
        Console.WriteLine("Test Suite relative mutation beta  power: {0:0.##}", beta_power);

        Console.WriteLine("\nDone");

      }
      catch (Exception ex)
      {
        // Any exception ends the whole run here, and later mutants are not tried.
        Console.WriteLine("Fatal: " + ex.Message);
      }

    } // end Main


    // helper static function to return mutated instruction
    static private string mutatedInstruction(string instruction)
    {
      // Stays null for an instruction not in brInstructions; callers only pass values taken from
      // that array.
      string retString = null;
      for (int i = 0; i < brInstructions.Length; i++)
        if (brInstructions[i] == instruction)
          retString = brComplements[i];

      return retString;
    } // end mutatedInstruction

  } // end class

  //  Simple class to hold information for conditional branch instructions
  //  that will be mutated
  class Info
  {
    /// <summary>
    /// Zero-based index into the in-memory line list, not a 1-based file line.
    /// </summary>
    public int lineNum;
    public string method;
    public string instruction;

    public Info(int lineNum, string method, string instruction)
    {
      this.lineNum = lineNum;
      this.method = method;
      this.instruction = instruction;
    }

  } // end class Info

} // end MutateAnalysis
