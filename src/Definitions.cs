namespace Global
{
    /// <summary>
    /// The names of the demo server's commands and their parameters, as clients send them.
    /// </summary>
    public static class Definitions
    {
        public const string CommandNameSetNumericalValue = "SetNumericalValue";
        public const string ParameterNameNumericalValue = "NumericalValue";
        public const string CommandNameSetStringValue = "SetStringValue";
        public const string ParameterNameStringValue = "StringValue";
    }
}
