// Start program of the Revit stand-in: loads the add-in from the built Planejados.addin as Revit does, opens the
// project file given (none: a new unsaved project) and reads the user's commands, one a line:
// select ID... | pick LIST N | click TEXT | save | quit. After each it raises Idling and prints the ribbon.
using System;
using System.IO;
using System.Linq;
using RevitStandIn;

class Program
{
    static void Main(string[] args)
    {
        Host host = new Host();
        Console.WriteLine("OnStartup: " + host.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Planejados.addin")));
        host.Open(args.FirstOrDefault());
        string line = "";
        do
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = string.Join(" ", words.Skip(1));
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null: break;
                    case "select": host.Select(words.Skip(1).Select(int.Parse).ToArray()); break;
                    case "pick": host.Pick(words[1], int.Parse(words[2])); break;
                    case "click": Console.WriteLine(rest + ": " + (host.Click(rest)?.ToString() ?? "not enabled")); break;
                    case "save": host.Save(); break;
                    case "quit": Console.WriteLine("OnShutdown: " + host.Shutdown()); return;
                    default: Console.WriteLine("Commands: select ID..., pick LIST N, click TEXT, save, quit"); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            host.Idle();
            Console.Write(host.Describe());
        }
        while ((line = Console.ReadLine()) != null);
    }
}
