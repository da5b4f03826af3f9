using System.Collections.Generic;
using System.Linq;

namespace ConfigurationEditor.DeviceCommunication;
/// <summary>
/// represents a device parameter hierarchy tree (parameters and catalogues).
/// </summary>
public class ParameterCatalogue
{
    public string Name { get; set; } = string.Empty;
    public AccessRights AccessRights { get; set; }
    public List<ParameterCatalogue> Children { get; set; } = new();
    public List<Parameter> Parameters { get; set; } = new();
    /// <summary>
    /// True if the node has either children or parameters.
    /// </summary>
    public bool HasData => Children.Any() || Parameters.Any();
}
