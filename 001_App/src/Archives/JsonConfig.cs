/*
 * Loads a T from a JSON file, returning a new T without writing when the file is absent. On a
 * parse failure it backs up the file, tries one backslash-to-slash repair inside a regex match,
 * and rewrites the file with the repaired or default object, reporting which outcome through log.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Text.Json;
using App.Strings;

namespace App.Archives;

internal static class JsonConfig
{
    internal static T LoadOrCreate<T>(string path, Action<string> log) where T : new()
    {
        if (!File.Exists(path))
            return new T();

        string json = File.ReadAllText(path);

        // Only JsonException is caught, so file-system errors reach the caller, and a null result
        // joins the recovery path.
        try
        {
            return JsonSerializer.Deserialize<T>(json) ?? throw new JsonException();
        }
        catch (JsonException)
        {
            string backupPath = path + StringTable.GetString773() + DateTime.UtcNow.ToString(StringTable.GetString774()) +
                             StringTable.GetString775() + Guid.NewGuid().ToString(StringTable.Text094()) + StringTable.GetString776();
            File.Copy(path, backupPath);

            var defaultInstance = new T();
            bool recovered = false;
            MatchCollection matches = Regex.Matches(json, StringTable.GetString777());
            // Zero or several matches skip the repair and keep the default T.
            if (matches.Count == 1)
            {
                Group group = matches[0].Groups[StringTable.Text047()];
                string repaired = json[..group.Index] + group.Value.Replace('\\', '/') + json[(group.Index + group.Length)..];

                try
                {
                    defaultInstance = JsonSerializer.Deserialize<T>(repaired) ?? throw new JsonException();
                    recovered = true;
                }
                catch (JsonException)
                {
                }
            }

            // Writing a temp file and then moving it keeps a failed write from truncating path,
            // and finally removes any leftover temp file.
            string tempPath = path + StringTable.Text027() + Guid.NewGuid().ToString(StringTable.Text094()) + StringTable.Text132();
            try
            {
                File.WriteAllText(tempPath, JsonSerializer.Serialize(defaultInstance));
                File.Move(tempPath, path, overwrite: true);
            }
            finally
            {
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }

            log(recovered ? StringTable.GetString779() : StringTable.GetString778());
            return defaultInstance;
        }
    }
}
