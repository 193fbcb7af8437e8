/*
 * Groups visible users into per-department lists of NewEmployee or NewEmployeeFace wrappers with a
 * count, and the flag picks which list is filled while the other stays null. Every instance shares
 * one static roster of users. The constructor taking only a user list replaces that roster, the
 * named and department constructors append users not yet in it, and the parameterless constructor
 * reads it to build an "All" group. So the replacing constructor must run before the others, and
 * AddAllEmployeesList belongs after all departments are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Data;






namespace LormeDor.iiko.Back.Plugins.Biometric.Settings
{
	public class DepartmentEmployees
	{
		public string DepartmentName { get; set; }

		public Guid DepartmentId { get; set; }

		public int EmployeesCount { get; set; }

		public List<NewEmployee> Employees { get; set; }

		public List<NewEmployeeFace> FaceEmployees { get; set; }

		/// <summary>
		/// Shared roster that stays null until the constructor taking only a user list assigns it.
		/// </summary>
		private static List<User> allUsers { get; set; }



		public DepartmentEmployees(bool constructFaceEmployeesList = false)
		{
			DepartmentName = "All";
			DepartmentId = Guid.Empty;
			if (constructFaceEmployeesList)
			{
				FaceEmployees = allUsers.Select(u => new NewEmployeeFace(u)).ToList();
				EmployeesCount = FaceEmployees.Count();
			}
			else
			{
				Employees = allUsers.Select(u => new NewEmployee(u)).ToList();
				EmployeesCount = Employees.Count();
			}
		}
		public DepartmentEmployees(List<User> users, string departmentName, bool constructFaceEmployeesList = false)
		{
			DepartmentName = departmentName;
			DepartmentId = Guid.Empty;

			var visibleUsers = users.Where(u => u.IsVisible()).ToList();
			// Contains relies on User equality, so a user seen in two departments enters the
			// roster once.
			allUsers.AddRange(visibleUsers.Where(u => !allUsers.Contains(u)));
			if (constructFaceEmployeesList)
			{
				FaceEmployees = visibleUsers.Select(u => new NewEmployeeFace(u)).ToList();
				EmployeesCount = FaceEmployees.Count();
			}
			else
			{
				Employees = visibleUsers.Select(u => new NewEmployee(u)).ToList();
				EmployeesCount = Employees.Count();
			}
		}
		public DepartmentEmployees(List<User> users, bool constructFaceEmployeesList = false)
		{
			DepartmentName = "NoDepartmentPreference";
			DepartmentId = Guid.Empty;

			var visibleUsers = users.Where(u => u.IsVisible()).ToList();
            // Replaces rather than appends, which resets the roster for a new pass.
            allUsers = visibleUsers;
			if (constructFaceEmployeesList)
			{
				FaceEmployees = visibleUsers.Select(u => new NewEmployeeFace(u)).ToList();
				EmployeesCount = FaceEmployees.Count();
			}
			else
			{
				Employees = visibleUsers.Select(u => new NewEmployee(u)).ToList();
				EmployeesCount = Employees.Count();
			}
		}
		public DepartmentEmployees(IReadOnlyCollection<User> users, DepartmentEntity department, bool constructFaceEmployeesList = false)
		{
			DepartmentName = department.Name;
			DepartmentId = department.Id;

			// Unlike the other constructors, users are filtered per department, and DepartmentId
			// carries the real department id.
			List<User> filteredUsers = users.Where(u => u.IsVisibleForDepartment(department)).ToList();
			if (constructFaceEmployeesList)
			{
				FaceEmployees = filteredUsers.Select(u => new NewEmployeeFace(u)).ToList();
				EmployeesCount = FaceEmployees.Count();
			}
			else
			{
				Employees = filteredUsers.ToList().Select(u => new NewEmployee(u)).ToList();
				EmployeesCount = Employees.Count();
			}
			allUsers.AddRange(filteredUsers.Where(u => !allUsers.Contains(u)));
		}

		public static void AddAllEmployeesList(List<DepartmentEmployees> departmentsEmployees, bool constructFaceEmployeesList = false)
		{
			var employeesList = new DepartmentEmployees(constructFaceEmployeesList);
			// Index 0 puts the "All" group first, so lists [A, B] become [All, A, B].
			departmentsEmployees.Insert(0, employeesList);
		}
	}
}
