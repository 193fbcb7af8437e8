/*
 * Register turns a code into a Guid. Authorize takes that Guid with working states and a version
 * and returns an AuthResponse.
 */
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Back.SmartKiosk.Enums;
using System;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces
{
    internal interface IAuthService
    {
        Guid Register(string code);
        AuthResponse Authorize(Guid sstId, WorkingState[] states, string version);
    }
}
