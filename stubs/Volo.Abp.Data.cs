// Stand-in for the ABP package Volo.Abp.Data: extra properties kept in a dictionary on an entity or DTO.
using System.Text.Json;

namespace Volo.Abp.Data;

public class ExtraPropertyDictionary : Dictionary<string, object?>;

public interface IHasExtraProperties
{
    ExtraPropertyDictionary ExtraProperties { get; }
}

public static class HasExtraPropertiesExtensions
{
    public static bool HasProperty(this IHasExtraProperties source, string name) => source.ExtraProperties.ContainsKey(name);

    public static void SetProperty(this IHasExtraProperties source, string name, object? value) => source.ExtraProperties[name] = value;

    // Values read back from JSON arrive as JsonElement and are converted to the asked type.
    public static T GetProperty<T>(this IHasExtraProperties source, string name, T defaultValue = default!) =>
        source.ExtraProperties.GetValueOrDefault(name) switch
        {
            null => defaultValue,
            JsonElement element => element.Deserialize<T>()!,
            var value => (T)Convert.ChangeType(value, typeof(T))
        };
}
