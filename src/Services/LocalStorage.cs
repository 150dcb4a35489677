/*
 * Stores app state as JSON strings in MAUI Preferences, keyed by StorageType member names. It can
 * also clear that state or the cache directory. IsDirty reports whether a non-empty issue id is
 * stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using TyckTill.Helpers;

namespace TyckTill.Services;

public class LocalStorage : ILocalStorage
{
    public async Task SetValue(StorageType type, object value)
    {
        var serializedValue = JsonConvert.SerializeObject(value);
        // The enum member name becomes the preference key, so Clear can find every key by listing
        // the enum's names.
        Preferences.Set(type.ToString(), serializedValue);
        await Task.CompletedTask;
    }

    public T GetValue<T>(StorageType type)
    {
        try
        {
            var raw = Preferences.Get(type.ToString(), string.Empty);
            return raw is null ? default : JsonConvert.DeserializeObject<T>(raw);
        }
        catch (Exception exception)
        {
            // Any failure while reading or parsing is written to the console and returns
            // default(T) instead of throwing.
            Console.WriteLine(exception);
            return default;
        }
    }

    public void Clear()
    {
        // Every StorageType key is removed except Contact, so saved contact details survive a
        // reset.
        IEnumerable<string> keysToClear =
            from name in Enum.GetNames(typeof(StorageType))
            where name != StorageType.Contact.ToString()
            select name;

        foreach (var key in keysToClear)
        {
            Preferences.Remove(key);
        }
    }

    /// <summary>
    /// Deletes both the files and the subdirectories in the cache directory, leaving the directory
    /// itself in place.
    /// </summary>
    public void ClearFiles()
    {
        var path = FileSystem.CacheDirectory;

        foreach (var file in Directory.GetFiles(path))
        {
            File.Delete(file);
        }

        foreach (var directory in Directory.GetDirectories(path))
        {
            Directory.Delete(directory, recursive: true);
        }
    }

    public bool IsDirty()
    {
        return !string.IsNullOrEmpty(Preferences.Get(StorageType.IssueId.ToString(), string.Empty));
    }
}
