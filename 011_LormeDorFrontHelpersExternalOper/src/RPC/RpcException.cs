/*
 * Exception that carries an RPC error text in the public Error field, so the text is present when
 * the exception travels as JSON inside RpcResponse.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace LormeDor.Front.Helpers.ExternalOperations.RPC
{
    public class RpcException : Exception
    {
        private const string DefaultMessage = "Ошибка при вызове внешней операции";

        public readonly string Error;

        [JsonConstructor] // the receiver of a response gets the remote text
        public RpcException(string message) : base(message)
        {
            Error = message;
        }

        public RpcException() : base(DefaultMessage)
        {
            Error = DefaultMessage;
        }

        /// <summary>
        /// Puts Error on its own line ahead of the base text, which holds the type, message and any
        /// stack trace.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(Error);

            return $"{stringBuilder}{base.ToString()}";
        }
    }
}
