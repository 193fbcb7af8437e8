/*
 * Declares registering by a code, which returns a Guid, and authorizing that sstId with working
 * states and a version.
 */
using System;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using LormeDor.SST.Plugins.Back.Enums;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces
{
    interface IAuthService
    {
        Guid Register(string code);

        AuthResponse Authorize(Guid sstId, WorkingState[] states, string version);
    }
}
