/*
 * Flattens a JSON element into one "path: value" line per scalar. Nested property names are joined
 * with " / ", and array positions are shown as " [n]", counting from 1. A few known property
 * names, as well as booleans and nulls, are replaced with localized text. Output stops once 300
 * lines exist or beyond depth 12, and scalars are cut at 8000 characters. Any such cut appends a
 * limited notice at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ZendaTec;

public static class EvidenceDisplay
{
    public static string Format(JsonElement value)
    {
        var lines = new List<string>();
        var limited = false;
        void Visit(JsonElement item, string path, int depth)
        {
            // The limit is checked before each item is visited. Once 300 lines exist, every later
            // item is skipped but still sets the flag, and items at depth 13 or more are never
            // printed.
            if (lines.Count >= 300 || depth > 12)
            {
                limited = true;
                return;
            }

            if (item.ValueKind == JsonValueKind.Object)
            {
                var properties = item.EnumerateObject().ToArray();
                // Empty objects still produce a line so they stay visible.
                if (properties.Length == 0) lines.Add(path + ": {}");
                foreach (var property in properties)
                {
                    var label = property.Name switch
                    {
                        "service" => L.T("Evidence_Service"),
                        "state" => L.T("Evidence_State"),
                        "status" => L.T("Evidence_Status"),
                        "start_mode" => L.T("Evidence_StartMode"),
                        "active" => L.T("Evidence_Active"),
                        "enabled" => L.T("Evidence_Enabled"),
                        _ => property.Name
                    };
                    // Top-level properties get no separator because the root path is empty. For
                    // example, {"a":[true]} yields "a [1]:" followed by the localized yes.
                    Visit(property.Value, path.Length == 0 ? label : path + " / " + label, depth + 1);
                }
                return;
            }

            if (item.ValueKind == JsonValueKind.Array)
            {
                if (item.GetArrayLength() == 0) lines.Add(path + ": " + L.T("Evidence_Empty"));
                var index = 0;
                foreach (var child in item.EnumerateArray())
                    Visit(child, path + " [" + (++index) + "]", depth + 1);
                return;
            }

            var scalar = item.ValueKind switch
            {
                JsonValueKind.Undefined or JsonValueKind.Null => L.T("Model_NotReported"),
                JsonValueKind.True => L.T("Modern_Yes"),
                JsonValueKind.False => L.T("Modern_No"),
                JsonValueKind.String => string.IsNullOrEmpty(item.GetString()) ? "\"\"" : item.GetString()!,
                _ => item.ToString()
            };
            if (scalar.Length > 8000)
            {
                // The first 8000 characters are kept and an ellipsis is added.
                scalar = scalar[..8000] + "…";
                limited = true;
            }
            lines.Add(path + ": " + scalar);
        }

        Visit(value, "", 0);
        if (limited) lines.Add(L.T("Evidence_Limited"));
        return string.Join(System.Environment.NewLine, lines);
    }

    /// <summary>
    /// The input is compared after trimming and lowercasing, so whitespace-only text counts as not
    /// reported. Unrecognized text is returned as given, untrimmed.
    /// </summary>
    public static string Boolean(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        "1" or "true" => L.T("Modern_Yes"),
        "0" or "false" => L.T("Modern_No"),
        "" or null => L.T("Model_NotReported"),
        _ => value!
    };
}
