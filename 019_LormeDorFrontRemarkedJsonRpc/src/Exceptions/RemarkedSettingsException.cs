/*
 * Exception subtype with an optional message that adds no data to Exception.
 */
using System;

namespace LormeDor.Front.Remarked.JsonRpc.Exceptions
{
    internal class RemarkedSettingsException : Exception
    {
        public RemarkedSettingsException(){}

        public RemarkedSettingsException(string message) : base(message){}
    }
}
