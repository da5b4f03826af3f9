/*
 * Register address and size of a parameter; the copy constructor turns null into an empty address
 * and size 0.
 */
namespace ConfigurationEditor.DeviceCommunication;
public class ModbusDescriptor
{
    public int SizeBytes { get; set; }
    public string Address { get; set; } = string.Empty;

    public ModbusDescriptor() { }

    public ModbusDescriptor(ModbusDescriptor? other)
    {
        if (other != null)
        {
            this.Address = other.Address;
            this.SizeBytes = other.SizeBytes;
        }
    }
}
