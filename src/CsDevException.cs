/*
 * Exception for device library failures; ErrorCode carries an optional number and stays 0 unless
 * the two-argument constructor sets it.
 */
using System;
namespace ConfigurationEditor.DeviceCommunication;

public class CsDevException : Exception
{
    public int ErrorCode { get; }

    public CsDevException(string message) : base(message) { }

    public CsDevException(string message, int errorCode) : base(message)
    {
        ErrorCode = errorCode;
    }

    public CsDevException(string message, Exception innerException) : base(message, innerException) { }
}
