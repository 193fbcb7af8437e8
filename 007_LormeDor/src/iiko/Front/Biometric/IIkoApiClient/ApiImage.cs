/*
 * Plain data shapes for user photos: ApiImage pairs a user id and name with a Base64 picture, and
 * ApiImageResponse wraps a result string, an untyped errors object and an id and data payload.
 */
using System;

namespace LormeDor.iiko.Front.Biometric.IIkoApiClient
{
    // ReSharper disable once InconsistentNaming
    public struct ApiImage
    {
        public Guid UserId { get; set; }
        public string Base64 { get; set; }
        public string UserName { get; set; }
    }

    // ReSharper disable once InconsistentNaming
    public struct ApiImageResponseData
    {
        public Guid id { get; set; }
        public string data { get; set; }
    }

    public struct ApiImageResponse
    {
        public string result { get; set; }
        public object errors { get; set; }
        public ApiImageResponseData response { get; set; }
    }
}
