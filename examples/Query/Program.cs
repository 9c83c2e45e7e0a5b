// Loads a tree from an XML file, shows it, then evaluates each TNL expression given after the file name.
// Usage: dotnet run --project examples/Query -- FILE.xml [TNL ...]
using System;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Common.DataTree.Tnl;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Query FILE.xml [TNL ...]");
    return 1;
}

TreeNav nav = TreeFactory.Default.CreateTreeFromXmlFile(args[0]);
Console.WriteLine(nav.Show(EShowFormat.All));
for (int i = 1; i < args.Length; i++)
{
    try
    {
        TnlResult result = nav.Evaluate(args[i]);
        Console.WriteLine(args[i] + " => " + result.ResultType + " " + result.AsStr);
    }
    catch (DataTreeException ex)
    {
        Console.WriteLine(args[i] + " => error: " + ex.Message);
    }
}
return 0;
