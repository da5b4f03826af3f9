/*
 * Three access levels, from no access through read-only to read-write.
 */
namespace ConfigurationEditor.DeviceCommunication
{
    public enum AccessRights
    {
        None,
        ReadOnly,
        ReadWrite
    }
}
