/*
 * Carries an RPC error message in Error, either the given text or a fixed default.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace LormeDor.Binaries.ExternalOperations.RPC;

public class RpcException : Exception
{ 
    private const string DefaultMessage = "Ошибка при вызове внешней операции";
    
    public readonly string Error;
    
    [JsonConstructor] // the receiver of a response gets the remote text
    public RpcException(string message): base(message)
    {
        Error = message;
    }
    
    public RpcException(): base(DefaultMessage)
    {
        Error = DefaultMessage;
    }

    /// <summary>
    /// Puts Error on its own line before the base text, which already contains the message, so the
    /// text appears twice.
    /// </summary>
    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.AppendLine(Error);
        return stringBuilder.ToString() + base.ToString();
    }
}
