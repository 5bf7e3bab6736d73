/*
 * Checks the command space and event space that DemoOpcServer builds, and what OnCommandReceived
 * does with commands. Commands and parameters are compared as joined strings in creation order,
 * and categories by name in order along with their attributes. The command test writes through a
 * leaf of the tree built from the shipped file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpcServerFramework;
using OpcServerFrameworkImpl;
using Xunit;

namespace DemoOpcServer.Tests
{
    public class SpacesTests
    {
        [Fact]
        public void CreateDetectorTypes_MakesTheDefaultTypeWithItsTwoCommands()
        {
            DemoOpcServer server = new DemoOpcServer();
            server.CreateDetectorTypes();

            // Fails unless CreateDetectorTypes made exactly one type; otherwise it returns that
            // type for the checks below.
            IDetectorType detectorType = Assert.Single(server.CmdItem.DetectorTypes);
            Assert.Equal("default detector type", detectorType.Name);
            Assert.Equal(new[] { "SetNumericalValue:Set numerical value:Writes a number to the item.", "SetStringValue:Set string value:Writes a text to the item." },
                detectorType.Commands.Select(command => command.Name + ":" + command.DisplayName + ":" + command.Description));
            // Assert.Single inside the projection also fails if a command has no parameter or more
            // than one.
            Assert.Equal(new[] { "NumericalValue:Numerical value:The number to write.:Numerical", "StringValue:String value:The text to write.:String" },
                detectorType.Commands.Select(command => Assert.Single(command.Parameters)).Select(parameter => parameter.Name + ":" + parameter.DisplayName + ":" + parameter.Description + ":" + parameter.Type));
        }

        [Fact]
        public void CreateEventSpace_MakesThreeCategories()
        {
            DemoOpcServer server = new DemoOpcServer();
            server.CreateEventSpace();

            Assert.Equal(new[] { "default category", "Category with attributes", "Category without attributes" }, server.Categories.Select(category => category.Name));
            Assert.Empty(server.Categories[0].Attributes);
            Assert.Equal(new Dictionary<string, Type> { { "StringAttribute", typeof(string) }, { "IntAttribute", typeof(int) } }, server.Categories[1].Attributes);
            Assert.Empty(server.Categories[2].Attributes);
        }

        [Fact]
        public void OnCommandReceived_SetCommandsWriteTheirParameterAndOthersNothing()
        {
            DemoOpcServer server = Framework.CreateServer();
            ICombiLeaf pressure = server.GetDaItem("Plant.Line1.Station1.Pressure");

            // Each Set command writes its parameter's text to the leaf as given, so "42" reads
            // back as text. The unknown command Reset leaves "high" in place even though it
            // carries a StringValue.
            server.OnCommandReceived(pressure, new CommandValue("SetNumericalValue", new Dictionary<string, string> { { "NumericalValue", "42" } }));
            Assert.Equal("42", pressure.Value);
            server.OnCommandReceived(pressure, new CommandValue("SetStringValue", new Dictionary<string, string> { { "StringValue", "high" } }));
            Assert.Equal("high", pressure.Value);
            server.OnCommandReceived(pressure, new CommandValue("Reset", new Dictionary<string, string> { { "StringValue", "low" } }));
            Assert.Equal("high", pressure.Value);
        }
    }
}
