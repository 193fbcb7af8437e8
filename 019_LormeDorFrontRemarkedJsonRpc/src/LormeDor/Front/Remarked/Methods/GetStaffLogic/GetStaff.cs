/*
 * Builds a JSON-RPC request named GetStaff from the POS user list and hands it to
 * RequestHelper.SendRequest. GetStaffMethod first maps each user to a DTO through GetUsers, then
 * wraps the list in an RpcRequestConstructor and logs the resulting JSON before sending it.
 */
using LormeDor.Front.Remarked.JsonRpc.Helpers;
using LormeDor.Front.Remarked.JsonRpc;
using LormeDor.Front.Remarked.Methods.GetStaffLogic.GetStaffDTO;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.Methods.GetStaffLogic {
    internal class GetStaff {
        private const string _methodName = "GetStaff";

        public static void GetStaffMethod(IReadOnlyList<IUser> usersList) {
            var rpcConstructor = new RpcRequestConstructor<List<GetStaffObjToReturn>>(_methodName, GetUsers(usersList));

            PluginContext.Log.Info($@"
 ************************************** 
 IIKO => remarked GetStaff: 
 {rpcConstructor.ReadyJson} 
 ************************************** 
 ");

            RequestHelper.SendRequest(rpcConstructor.ReadyJson);
        }

        private static List<GetStaffObjToReturn> GetUsers(IReadOnlyList<IUser> usersList) {
            List<GetStaffObjToReturn> staffList = new List<GetStaffObjToReturn>();
            foreach (var user in usersList) {
                // First and last names come from the API's full-name lookup, not from the user
                // object.
                var fullName = PluginContext.Operations.GetUserFullName(user);
                // ShiftStatus becomes "1" when the user's session is open and "0" otherwise, as a
                // string.
                var obj = new GetStaffObjToReturn() {
                    Guid = user.Id,
                    Name = fullName.FirstName,
                    Surname = fullName.LastName,
                    ShiftStatus = Convert.ToInt32(user.IsSessionOpen).ToString()
                };

                staffList.Add(obj);
            }
            return staffList;
        }
    }
}
