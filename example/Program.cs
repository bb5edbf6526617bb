/*
 * Runs the VSSLibrary wrapper once against a database folder given on the command line, passing
 * each step's result through Check so that the first non-empty message ends the run. The check-out
 * copy is written next to srcsafe.ini. The printed history columns 0, 1, 2, 3, 4 and 7 are the
 * ones the tests read as version, user, date, action, label and comment.
 */
using System;
using System.IO;
using IVSSLibrary;

/// <summary>
/// Opens the database in a folder (writing its srcsafe.ini when it has none), adds a local file,
/// edits it through a check-out and check-in, labels it and prints its history.
/// </summary>
static class Program
{
    /// <summary>
    /// An empty result means the wrapper call worked. Anything else is printed and the process
    /// exits with code 1, which is kept apart from the 2 returned for wrong arguments.
    /// </summary>
    static void Check(string Result)
    {
        if (Result.Length == 0) return;
        Console.Error.WriteLine(Result);
        Environment.Exit(1);
    }

    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Example <database folder> <local file>");
            return 2;
        }
        string ini = Path.Combine(args[0], "srcsafe.ini");
        Directory.CreateDirectory(args[0]);
        if (!File.Exists(ini)) File.WriteAllText(ini, "Database_Name = Example\n");

        VSSLibrary vss = new VSSLibrary();
        Check(vss.OpenDB("Admin", "", ini));
        Check(vss.CreateProjectRecursive("$/Example/Src", "Example project"));
        Check(vss.AddItem("$/Example/Src", args[1], "First version", 0));

        string item = "$/Example/Src/" + Path.GetFileName(args[1]);
        string work = Path.Combine(args[0], "work_" + Path.GetFileName(args[1]));
        string comment = "Appended a line";
        Check(vss.CheckOutItem(item, work, ref comment, 0));
        File.AppendAllText(work, "A line added by the example." + Environment.NewLine);
        Check(vss.CheckInItem(item, work, ref comment, 0));
        Check(vss.LabelItem(item, "Example 1.0", "Labelled by the example"));

        string[,] history;
        Check(vss.GetHistory(out history, item, 0));
        for (int i = 0; i < history.GetLength(0); i++)
            Console.WriteLine("{0}  {1}  {2}  {3}  {4}  {5}", history[i, 0], history[i, 1], history[i, 2],
                history[i, 3], history[i, 4], history[i, 7]);
        return 0;
    }
}
