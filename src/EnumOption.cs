/*
 * One enum choice. Equality and hashing use only Value, so options with different Labels but the
 * same Value count as equal, and ToString returns the number.
 */
using System.Text.Json.Serialization;
namespace ConfigurationEditor.DeviceCommunication;

public class EnumOption
{
    [JsonPropertyName("Label")]
    public string Label { get; set; } = string.Empty;
    [JsonPropertyName("Value")]
    public int Value { get; set; }
    public override bool Equals(object? obj)
    {
        return obj is EnumOption other && Value == other.Value;
    }

    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value.ToString();
}
