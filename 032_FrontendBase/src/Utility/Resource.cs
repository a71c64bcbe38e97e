using System;

namespace Frontend.Base.Utility
{
    /// <summary>
    /// The choices the screen controls offer, and the texts a layout or generated code keeps them
    /// as. An editor's list position is cast to the member, so the order of members is the order
    /// of their lists.
    /// </summary>
    public static class Resource
    {
        /// <summary>Number kind of a numeric box.</summary>
        public enum Pattern
        {
            Int,
            Float
        }

        /// <summary>Value type of a label, named as the data sources name their types.</summary>
        public enum EnumValueType
        {
            @string,
            @int,
            @float
        }

        /// <summary>What a command button does.</summary>
        public enum CommandType
        {
            ParameterConfiguration,
            ParameterReset
        }

        /// <summary>A member name or value type text in any case ("Float", "float"); other text gives Int.</summary>
        public static Pattern StringToPatternTypeConverts(string pattern)
        {
            return Parse(pattern, Pattern.Int);
        }

        /// <summary>A member name ("float"); other text gives string.</summary>
        public static EnumValueType StringToEnumValueTypeConverts(string valueType)
        {
            return Parse(valueType, EnumValueType.@string);
        }

        /// <summary>The value type text of the member ("string", "int", "float").</summary>
        public static string EnumValueTypeConvertsToString(EnumValueType valueType)
        {
            return valueType.ToString();
        }

        /// <summary>
        /// A member name, or the button's value type ("command2" is a reset); other text gives
        /// ParameterConfiguration.
        /// </summary>
        public static CommandType StringToCommandTypeConverts(string commandType)
        {
            if (commandType == "command2")
                return CommandType.ParameterReset;
            return Parse(commandType, CommandType.ParameterConfiguration);
        }

        private static T Parse<T>(string text, T unknown) where T : struct, Enum
        {
            T value;
            return Enum.TryParse(text, true, out value) && Enum.IsDefined(value) ? value : unknown;
        }
    }
}
