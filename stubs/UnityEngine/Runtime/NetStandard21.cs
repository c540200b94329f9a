// Stands in for the .NET Standard 2.1 members of Unity's scripting runtime that .NET Framework 4.8
// lacks and the scripts call: string.Split on a string or on a char with options, and
// Enum.TryParse with a runtime type.
namespace System
{
    public static class NetStandard21Extensions
    {
        public static string[] Split(this string text, string separator, StringSplitOptions options = StringSplitOptions.None)
        {
            return text.Split(new[] { separator }, options);
        }

        public static string[] Split(this string text, char separator, StringSplitOptions options)
        {
            return text.Split(new[] { separator }, options);
        }

        extension(Enum)
        {
            public static bool TryParse(Type enumType, string value, out object result)
            {
                try
                {
                    result = Enum.Parse(enumType, value);
                    return true;
                }
                catch (Exception)
                {
                    result = null;
                    return false;
                }
            }
        }
    }
}
