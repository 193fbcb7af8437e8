/*
 * Adds a public integer id field to EmployeeModel; the empty constructor only runs base
 * construction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace LormeDor.Biometric.ApiClient.Models
{
	#region Base Models

    public class EmployeeModelGet : EmployeeModel
    {
		public int id;
		
		public EmployeeModelGet()
        {
        }
    }

    #endregion
}
