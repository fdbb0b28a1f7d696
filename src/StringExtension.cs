/*
 * Strips bracket markup from text while keeping the words it wraps, and turns <br/> into newlines.
 */
using System.Text.RegularExpressions;

public static class StringExtension {
    private static Regex regex = new Regex(@"\[[\s\S]*?\]([\s\S]*?)\[\/[\s\S]*?\]");
    private static Regex regex2 = new Regex(@"\[[\s\S]*?\]");
    public static string ToNormal(this string value) {
        // Each [open]text[/close] pair, matched lazily, loses every bracket token inside it, so
        // "[b]Hi[/b]<br/>x" becomes Hi, a newline, then x; brackets without a closing pair stay.
        value = regex.Replace(value, i => {
            return regex2.Replace(i.Value, string.Empty);
        });
        value = value.Replace("<br/>", "\n");

        return value;
    }
}
