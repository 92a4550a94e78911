/*
 * An assembly-wide static map from string keys to ints that starts out null.
 */
using System.Collections.Generic;

internal class E_SerialName
{
    internal static Dictionary<string, int> dictionary;
}
