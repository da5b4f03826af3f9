/*
 * Conversion settings for an enum parameter; through the copy constructor, each EnumParameter copy
 * gets its own instance.
 */
namespace ConfigurationEditor.DeviceCommunication;
public class EnumConverterInfo
{
    public long EnumSize { get; set; }
    public int MaxValue { get; set; } = 0;
    public int MinValue { get; set; } = 0;
    public int FirstStringIndex { get; set; } = 0;
    public bool IsNumericalEnum { get; set; } = false;

    public EnumConverterInfo()
    {

    }

    /// <summary>
    /// A null source leaves every field at its default, which is 0 or false.
    /// </summary>
    public EnumConverterInfo(EnumConverterInfo? other)
    {
        if(other != null)
        {
            this.EnumSize = other.EnumSize;
            this.MaxValue = other.MaxValue;
            this.MinValue = other.MinValue;
            this.FirstStringIndex = other.FirstStringIndex;
            this.IsNumericalEnum = other.IsNumericalEnum;
        }
    }
}
