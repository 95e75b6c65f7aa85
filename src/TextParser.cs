/// <summary>
/// Scans strings by index. Next tests whether a needle, or the first matching one of several,
/// starts at a position, and Until finds the next such position. SkipWhite passes over whitespace,
/// and ParseBrackets and ParseString find the end of a bracketed group or quoted string. A position
/// that is not found is reported as the string's length.
/// </summary>
public static class TextParser
{
    public static bool Next(string str, int index, string needle) 
    {
        if (str.Length - index < needle.Length) return false;
        for (int j = 0; j < needle.Length; j++)
        {
            if (needle[j] != str[index+j]) return false;
        }
        return true;
    }

    public static string Next(string str, int index, string[] needles)
    {
        for (int i = 0; i < needles.Length; ++i)
        {
            if (Next(str, index, needles[i])) return needles[i];
        }
        return null;
    }

    public static int Until(string str, int start, string needle)
    {
        for (int i = start; i <= str.Length-needle.Length; i++)
        {
            if (Next(str, i, needle)) return i;
        }
        return str.Length;
    }

    public static int Until(string str, int start, string[] needles)
    {
        for (int i = start; i <= str.Length; i++)
        {
            for (int j = 0; j < needles.Length; j++)
            {
                if (Next(str, i, needles[j])) return i;
            }
        }
        return str.Length;
    }

    public static int SkipWhite(string path, int s)
    {
        while (s < path.Length && char.IsWhiteSpace(path[s])) s++;
        return s;
    }

    /// <summary>
    /// Counts nesting across all three bracket kinds together and skips quoted text, so brackets
    /// inside quotes are ignored. For (a[b]) from 0 the level reaches 2 and the method returns 5,
    /// the closing parenthesis.
    /// </summary>
    public static int ParseBrackets(string path, int s)
    {
        int level = 0;
        for (; s < path.Length; s++)
        {
            char symbol = path[s];
            switch (symbol)
            {
                case '(':
                case '[':
                case '{':
                    level++;
                    break;
                case ')':
                case ']':
                case '}':
                    level--;
                    if (level == 0) return s;
                    break;
                case '"':
                    s = ParseString(path, s);
                    break;
            }
        }
        // Min covers the case where ParseString stopped at the end and the loop increment went one
        // past it.
        return System.Math.Min(s, path.Length);
    }

    public static int ParseString(string path, int s)
    {
        s++;
        for (; s < path.Length; s++)
        {
            if (path[s] == '"') break;
        }
        // Index of the closing quote, or the length if there is none.
        return s;
    }
}
