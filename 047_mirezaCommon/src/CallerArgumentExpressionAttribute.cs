namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler attribute that .NET Framework 4.8 lacks: with it the C# compiler fills an
    /// optional string parameter with the text of another argument (ThrowIf.Argument.IsNull).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
