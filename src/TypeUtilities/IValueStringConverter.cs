/*
 * Converts values to strings and back, given the target type when parsing.
 */
using System;

namespace TypeUtilities
{
    public interface IValueStringConverter
    {
        string ConvertToString(object value);
        object ConvertFromString(Type type, string data);
    }
}
