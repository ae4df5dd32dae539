/*
 * Checks a built-in list of Max test cases against Utility.Max, prints pass and fail counts, then
 * overwrites a results file with those counts and the time. Each case is a colon-separated string
 * with an id, an operation name, three arguments and the expected result.
 */
namespace TestHarness
{
  using System;
  using System.Collections;
  using System.IO;
  using LibUnderTest;

  class Run
  {
    [STAThread]
    static void Main(string[] args)
    {
      try
      {
        ArrayList al = new ArrayList();
        al.Add("0001:Max:1:7:9:9");
        al.Add("0002:Max:7:1:9:9");
        al.Add("0003:Max:2:9:9:9");
        al.Add("0004:Max:9:7:9:9");
        al.Add("0005:Max:9:9:9:9");

        al.Add("0006:Max:-3:3:5:5");
        al.Add("0007:Max:3:-3:5:5");
        al.Add("0008:Max:-2:5:5:5");
        al.Add("0009:Max:5:3:5:5");
        al.Add("0010:Max:5:5:5:5");

        Console.WriteLine("Begin test run");

        int pass = 0; int fail = 0;
        for (int i = 0; i < al.Count; ++i)
        {
          string line = (string)al[i];
          // For example, "0006:Max:-3:3:5:5" gives id 0006, a = -3, b = 3, c = 5 and expected 5.
          string[] tokens = line.Split(new char[] { ':' });
          string caseID = tokens[0];
          string opStr = tokens[1];
          // Cases with any other operation name are skipped and counted as neither pass nor fail.
          if (opStr == "Max")
          {
            int a = int.Parse(tokens[2]);
            int b = int.Parse(tokens[3]);
            int c = int.Parse(tokens[4]);
            int expected = int.Parse(tokens[5]);
            Utility u = new Utility();
            int actual = u.Max(a, b, c);
            if (actual == expected) ++pass; else ++fail;
          }
        }
        Console.WriteLine("Num pass = " + pass);
        Console.WriteLine("Num fail = " + fail);

        // Log test run to results file
        string ts = DateTime.Now.ToShortTimeString();
        // FileMode.Create replaces any earlier results, and the relative path is resolved from the
        // current working directory.
        FileStream f = new FileStream("../../../TestHarness/Results/Results.txt", FileMode.Create);
        StreamWriter sw = new StreamWriter(f);
        sw.Write(pass + ",");
        sw.Write(fail + ",");
        // The file ends up with one line of the form pass,fail,time.
        sw.WriteLine(ts);
        sw.Close();
        f.Close();

        Console.WriteLine("End test run");
      }
      catch (Exception ex)
      {
        // A parse or file error stops the run here, so later steps are not reached.
        Console.WriteLine("Fatal error: " + ex.Message);
      }
    } // Main
  } // Class Run
} // ns
