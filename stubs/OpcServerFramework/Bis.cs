// Stand-in for the OPC DA/AE server framework's common types and logger, which cannot be had here.
using System;

namespace Bosch.BIS.CommonRequirementsInterfaces
{
    /// <summary>
    /// The state that an event carries; any number is a state.
    /// </summary>
    public enum BisState : ulong
    {
    }

    /// <summary>
    /// The level of a leaf, from Device (lowest) to Plant (highest); the levels between stay unnamed.
    /// </summary>
    public enum Hierarchy
    {
        Device = 1,
        Plant = 4
    }
}

namespace Bis.Core
{
    public class BisLogger
    {
        private static readonly BisLogger instance = new BisLogger();

        public static BisLogger Instance
        {
            get { return instance; }
        }

        public void WriteNormal(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}
