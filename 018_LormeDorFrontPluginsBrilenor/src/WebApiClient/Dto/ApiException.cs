/*
 * Exception for server API errors; Error keeps the text shown to the operator and falls back to a
 * fixed message when none is given.
 */
using System;
using System.Text;

namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;

internal class ApiException : Exception
{
    private const string DefaultMessage = "Ошибка при вызове api сервера Ромашка";
    public readonly string Error;

    public ApiException(string message)
        : base(message)
    {
        Error = message;
    }

    public ApiException()
        : base(DefaultMessage)
    {
        Error = DefaultMessage;
    }

    /// <summary>
    /// Puts Error on its own first line, before the base text with type, message and stack trace.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendLine(Error);
        return builder.ToString() + base.ToString();
    }
}
