using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using OpcServerFramework;
using Xunit;

// The tests that build items read DemoOpcServer.xml next to DemoOpcServer.dll, and some replace it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DemoOpcServer.Tests
{
    /// <summary>
    /// Calls the server as the framework does, and reads back what it built.
    /// </summary>
    static class Framework
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        public static DemoOpcServer CreateServer()
        {
            DemoOpcServer server = new DemoOpcServer();
            server.CreateDetectorTypes();
            server.CreateEventSpace();
            server.CreateItems();
            return server;
        }

        /// <summary>
        /// Collects the events fired in any category of the server.
        /// </summary>
        public static BlockingCollection<IAeEvent> Events(DemoOpcServer server)
        {
            BlockingCollection<IAeEvent> events = new BlockingCollection<IAeEvent>();
            foreach (IAeCategory category in server.Categories)
            {
                category.Fired += events.Add;
            }
            return events;
        }

        /// <summary>
        /// Lists each leaf below the node as "qualified name:hierarchy:detector type", nodes first.
        /// </summary>
        public static List<string> Leaves(ICombiNode node)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < node.NbNodes; i++)
            {
                result.AddRange(Leaves(node.GetNode(i)));
            }
            for (int i = 0; i < node.NbLeaves; i++)
            {
                ICombiLeaf leaf = node.GetLeaf(i);
                result.Add(leaf.QualifiedName + ":" + (int)leaf.Hierarchy + ":" + leaf.DetectorType.Name);
            }
            return result;
        }
    }

    /// <summary>
    /// Replaces DemoOpcServer.xml with the test's own content until disposed, then puts the shipped file back.
    /// </summary>
    sealed class ServerXml : IDisposable
    {
        private readonly string shipped = File.ReadAllText(Helper.DemoOpcServerFilePath);

        public ServerXml(string content)
        {
            File.WriteAllText(Helper.DemoOpcServerFilePath, "<DemoOpcServer>" + content + "</DemoOpcServer>");
        }

        public void Dispose()
        {
            File.WriteAllText(Helper.DemoOpcServerFilePath, shipped);
        }
    }
}
