/*
 * Runs DemoOpcServer in a console the way the framework would, with the server object as the only
 * shared state. First its definitions and the result of Test() are printed. Then the command
 * space, event space and items are built, and all of it is listed before OnStart. After that, each
 * input line goes through parsing, GetDaItem and a one-parameter CommandValue into
 * OnCommandReceived. End of input leads to OnStop, so every step relies on the ones before it
 * having run.
 */
using System;
using System.Collections.Generic;
using OpcServerFramework;
using OpcServerFrameworkImpl;

namespace Example
{
    /// <summary>
    /// Plays the framework's part: creates the server, calls it in the framework's order, shows what it
    /// built, passes each line of standard input to it as a command and stops it at the end of input.
    /// A line reads "&lt;item path&gt; &lt;command&gt; &lt;parameter&gt;=&lt;value&gt;".
    /// </summary>
    class Program
    {
        static void Main()
        {
            DemoOpcServer.DemoOpcServer server = new DemoOpcServer.DemoOpcServer();

            IOpcServerFrameworkDefinitions definitions = server.GetDefinitions();
            Console.WriteLine("ProgId '{0}', Description '{1}', DA {2}, AE {3}, wait for OnStart {4}",
                definitions.ProgId, definitions.Description, definitions.DaGuid, definitions.AeGuid,
                definitions.WaitUntilOnStartReturnedBeforeSendingCommands);
            Console.WriteLine("Error detector type '{0}', Test() = {1}", server.GetErrorDetectorTypeName(), server.Test());

            // CreateItems looks detector types up by name (the item tests register one before
            // calling it), so the types must exist before the items are built.
            server.CreateDetectorTypes();
            server.CreateEventSpace();
            server.CreateItems();

            foreach (IDetectorType detectorType in server.CmdItem.DetectorTypes)
            {
                Console.WriteLine("Detector type '{0}'", detectorType.Name);
                foreach (ICommand command in detectorType.Commands)
                {
                    Console.WriteLine("  Command {0} ('{1}': {2})", command.Name, command.DisplayName, command.Description);
                    foreach (CommandParameter parameter in command.Parameters)
                    {
                        Console.WriteLine("    Parameter {0}: {1} ('{2}': {3})", parameter.Name, parameter.Type, parameter.DisplayName, parameter.Description);
                    }
                }
            }
            foreach (IAeCategory category in server.Categories)
            {
                Console.WriteLine("Category '{0}'", category.Name);
                foreach (KeyValuePair<string, Type> attribute in category.Attributes)
                {
                    Console.WriteLine("  Attribute {0}: {1}", attribute.Key, attribute.Value.Name);
                }
            }
            Console.WriteLine("Items:");
            PrintNode(server.CombiNode, "  ");

            // The item tests show that OnStart starts replaying values from DemoOpcServer.xml and
            // returns while the replay goes on, so its log lines may interleave with command
            // output below.
            server.OnStart();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A count of 3 keeps spaces inside the value: "a.x SetStringValue StringValue=two
                // words" gives "a.x", "SetStringValue" and "StringValue=two words".
                string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                // A result below 1 covers three cases: fewer than three parts (-1), no '=' (-1),
                // and a parameter name starting with '=' (0). So a parameter name is never empty,
                // while the value after '=' may be.
                int equalsPos = parts.Length == 3 ? parts[2].IndexOf('=') : -1;
                if (equalsPos < 1)
                {
                    Console.WriteLine("Not of the form '<item path> <command> <parameter>=<value>': {0}", line);
                    continue;
                }

                // The path is resolved from the root, and its last name is looked up among leaves
                // only, so a path that ends at a node also gives null.
                ICombiLeaf leaf = server.GetDaItem(parts[0]);
                if (leaf == null)
                {
                    Console.WriteLine("No item '{0}'", parts[0]);
                    continue;
                }

                // Only one parameter per line is passed on: the key is the text before the first
                // '=', so "StringValue=a=b" gives the value "a=b".
                Dictionary<string, string> parameterValues = new Dictionary<string, string>();
                parameterValues.Add(parts[2].Substring(0, equalsPos), parts[2].Substring(equalsPos + 1));
                // Failures are caught per line so one bad command neither ends the loop nor skips
                // OnStop.
                try
                {
                    server.OnCommandReceived(leaf, new CommandValue(parts[1], parameterValues));
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Command failed: {0}", exception.Message);
                }
            }

            // Reached once ReadLine returns null; the item tests show OnStop is what ends a
            // looping value replay.
            server.OnStop();
        }

        /// <summary>
        /// Writes each child node followed by its own subtree, then this node's leaves, indenting
        /// two more spaces per level. The root is never printed itself, and its name is empty.
        /// </summary>
        static void PrintNode(ICombiNode node, string indent)
        {
            for (int i = 0; i < node.NbNodes; i++)
            {
                Console.WriteLine("{0}{1}", indent, node.GetNode(i).Name);
                PrintNode(node.GetNode(i), indent + "  ");
            }
            for (int i = 0; i < node.NbLeaves; i++)
            {
                ICombiLeaf leaf = node.GetLeaf(i);
                Console.WriteLine("{0}{1} (hierarchy {2}, detector type '{3}')", indent, leaf.Name, (int)leaf.Hierarchy, leaf.DetectorType.Name);
            }
        }
    }
}
