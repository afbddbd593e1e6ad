namespace MassCommon.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A host, user, password, token, id or JSON text is usable when it holds more than white space
        /// </summary>
        public static bool IsValid(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
