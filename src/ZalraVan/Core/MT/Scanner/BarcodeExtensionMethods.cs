/*
 * Substring helpers that clamp out-of-range arguments and return an empty string instead of
 * throwing.
 */
namespace ZalraVan.Core.MT.Scanner
{
    public static class ExtensionMethods
    {
        public static string SafeSubstring(this string Me,int Start)
        {
            // Null, empty, or a start at or past the end gives ""; a negative start reads from the
            // beginning.
            if(string.IsNullOrEmpty(Me) || Start >= Me.Length)
                return string.Empty;
            else
            {
                if(Start < 0)
                    Start = 0;

                return Me.Substring(Start);
            }
        }
        public static string SafeSubstring(this string Me,int Start, int Length)
        {
            // A negative start shortens the length by the same amount: ("ABCDEF", -2, 4) becomes
            // start 0, length 2, giving "AB". A length that runs past the end is cut, so
            // ("ABCDEF", 4, 5) gives "EF".
            if(Start < 0)
            {
                Length = Length + Start;
                Start = 0;
            }
            if(string.IsNullOrEmpty(Me) || Start >=Me.Length || Length <=0)
                return string.Empty;
            else
            {
                if(Start+Length <= Me.Length)
                    return Me.Substring(Start,Length);

                else
                    return Me.Substring(Start);
            }
        }
    }
}
