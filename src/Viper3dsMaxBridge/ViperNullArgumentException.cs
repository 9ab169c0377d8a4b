/*
 * Defines an argument exception whose main constructor builds its message by filling a resource
 * format string with a parameter's position, its name and its method's name; the other
 * constructors pass straight to the ArgumentException constructors.
 */
using System;
using System.Reflection;

namespace Viper3dsMaxBridge
{
    internal class ViperNullArgumentException : ArgumentException
    {
        /// <summary>
        /// Read once per type; format slots 0, 1 and 2 receive position, parameter name and method
        /// name.
        /// </summary>
        static readonly string MessageFormat = Viper3dsMaxBridge.Resources.Resource.OperatorParameterCannotBeNull;

        /// <summary>
        /// Position is zero-based, so the second parameter "count" of "Scale" yields 1, "count",
        /// "Scale"; ParamName stays unset here.
        /// </summary>
        public ViperNullArgumentException(MethodBase mi, ParameterInfo pi) :
            base(string.Format(ViperNullArgumentException.MessageFormat, pi.Position, pi.Name, mi.Name))
        { }

        public ViperNullArgumentException() : base()
        { }

        public ViperNullArgumentException(string message) : base(message)
        { }

        public ViperNullArgumentException(string message, Exception innerException) : base(message, innerException)
        { }

        public ViperNullArgumentException(string message, string paramName) : base(message, paramName)
        { }

        public ViperNullArgumentException(string message, string paramName, Exception innerException) :
            base(message, paramName, innerException)
        { }
    }
}
