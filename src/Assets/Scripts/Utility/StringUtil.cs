public static class StringUtil
{
    // True when the value has at least one character that is not white space.
    public static bool IsNotBlank(this string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
}
