/*
 * Main registers a data model, its controller, a hardware event manager, a listener and a
 * device-client sweeper with the ApplicationManager singleton, then loads and applies the project.
 * It prints every node's record, attaches printers to the sweeper's condition changes and the
 * event manager's events, starts the event manager, and only then passes the input lines to the
 * listener. Print renders any record through reflection, so the output follows each record type's
 * public properties.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Agent.Bridge;
using CommonARM;
using CommonARM.Management.Sweepers;
using Core.Common;
using DataManager;
using Engine;
using Engine.Events;
using Engine.Sweepers;

namespace AgentBridgeExample
{
    /// <summary>
    /// Loads a project into the engine stand-in and prints the agent's record of each node; then feeds the alarm
    /// server's lines from the input file and prints the record of each condition change and segment event.
    /// Arguments: [PROJECT.xml] [INPUT.txt] (default: the two files beside the program).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // The first argument is the project path and the second the input path; a missing
            // argument falls back to a file in the program's base directory, so passing one
            // argument gives that project with the default input.txt.
            var projectFile = args.Length > 0 ? args[0] : Path.Combine(folder, "project.xml");
            var inputFile = args.Length > 1 ? args[1] : Path.Combine(folder, "input.txt");

            var manager = ApplicationManager.Instance;
            var model = new DataModel();
            var dataController = new DataController(model);
            var events = new HWEventManager4();
            var listener = new ListenerManager(false);
            var sweeper = new DeviceClientSweeper();
            manager.RegisterDataManager(model, dataController);
            manager.RegisterHardwareEventManager(events);
            manager.RegisterListenerManager(listener);
            manager.RegisterManagmentSweeper(SweeperType.DeviceClient, sweeper);

            // LoadProject is given the ManagmentInfo of the manager that the objects above were
            // just registered with; if loading fails, the program exits with code 1 before
            // anything is printed to standard output.
            if (!dataController.LoadProject(projectFile, manager.ManagmentInfo))
            {
                Console.Error.WriteLine("Project not loaded: " + projectFile);
                return 1;
            }

            dataController.ApplyProject(ApplicationType.Integral);

            foreach (var node in dataController.GetAllNodes())
            {
                Print(node.ToEntity());
            }

            // Both handlers are attached before Start and before any input is fed, so every
            // condition change and event caused by the input lines is printed.
            sweeper.ChangeManagmentItemCondition += change => Print(change.ToEntityState());
            events.GotEvent += received =>
            {
                foreach (var ev in received)
                {
                    Print(ev.ToEntityEvent());
                }
            };
            events.Start();

            // Lines that are empty or all whitespace are skipped, as are lines starting with '#';
            // a line such as "  #x" is still passed on, because the '#' test runs on the untrimmed
            // line.
            foreach (var line in File.ReadLines(inputFile).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                listener.Receive(line);
            }

            return 0;
        }

        private static void Print(object record)
        {
            // Every public property except one named With is listed as Name=value, in the order
            // reflection returns them.
            var fields = record.GetType().GetProperties()
                .Where(property => property.Name != "With")
                .Select(property => property.Name + "=" + Text(property.GetValue(record)));
            Console.WriteLine(record.GetType().Name + " " + string.Join(" ", fields));
        }

        private static string Text(object value)
        {
            if (value is IDictionary dictionary)
            {
                // A dictionary is shown as {key: value, ...}; any other value goes through
                // Convert.ToString, which gives an empty string for null.
                return "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(key => key + ": " + dictionary[key])) + "}";
            }

            return System.Convert.ToString(value);
        }
    }
}
