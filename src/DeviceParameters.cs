/*
 * Holds a device's parameter tree and flattens it into a list of copied parameters with dotted
 * path names. The walk builds each path joined by newlines, then keeps at most
 * MaxLengthParameterName segments of it.
 */
using System;
using System.Collections.Generic;

namespace ConfigurationEditor.DeviceCommunication;
/// <summary>
/// Parameter hierarchy of a device.
/// </summary>
public class DeviceParameters
{
    public string DeviceName { get; set; } = string.Empty;
    public string FirmwareVersion { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
    public bool HasPassword { get; set; }
    public DeviceAlgorithm Algorithm { get; set; } = new();
    public List<ParameterCatalogue> Catalogues { get; set; } = new();

    /// <summary>
    /// Limits the number of path segments kept in a flat name, not the number of characters.
    /// </summary>
    public const int MaxLengthParameterName = 3;//device config max parameter name length
    /// <summary>
    /// Joins the parts with a newline and puts newName first, so a path grows innermost-first. If
    /// either part is empty, the other is returned on its own.
    /// </summary>
    private string CreateParameterName(string inputName, string newName)
    {
        string name;
        if (string.IsNullOrEmpty(newName))
        {
            name = inputName;
        }
        else if (string.IsNullOrEmpty(inputName))
        {
            name = newName;
        }
        else
        {
            name = newName + "\n" + inputName;
        }

        return name;
    }

    /// <summary>
    /// Children are visited before this catalogue's own parameters. Example: catalogue A, child B,
    /// parameter p gives the segments "p", "B", "A" and the flat name "p.B.A". A further level C
    /// under B gives "p.C.B", which drops the outermost name.
    /// </summary>
    private void CollectParameterCatalogue(List<Parameter> list, ParameterCatalogue catalogue, string name)
    {
        foreach(var child in catalogue.Children)
        {
            CollectParameterCatalogue(list, child, CreateParameterName(name, child.Name));
        }

        foreach(var param in catalogue.Parameters)
        {
            // Works on a copy so the tree's own parameters keep their short names.
            var newParam = param.CreateCopy();
            // RemoveEmptyEntries drops empty segments, so a path made only of empty names gives an
            // empty flat name.
            string[] segments = CreateParameterName(name, newParam.Name).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            string flatName = string.Empty;
            int segmentCount = segments.Length > MaxLengthParameterName ? MaxLengthParameterName : segments.Length;
            for (int i = 0; i < segmentCount; i++)
            {
                if (i != 0)
                    flatName += ".";
                flatName += segments[i];
            }
            newParam.Name = flatName;
            list.Add(newParam);
        }
    }

    public List<Parameter> CollectParameters()
    {
        var parameters = new List<Parameter>();

        foreach (var catalogue in Catalogues)
        {
            CollectParameterCatalogue(parameters, catalogue, catalogue.Name);
        }

        return parameters;
    }
}
