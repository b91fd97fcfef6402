/*
 * Defines a typed table and row type for Tasks. The constructor declares the columns that GetTasks
 * fills, and the two overrides make each row the table creates a TasksRow, so callers can cast
 * Rows to TasksRow and read fields through properties. Only the status and the two execution texts
 * have setters, matching the three columns that TasksBatchUpdate writes back.
 */
using System;
using System.Data;

namespace Pelvavan.SharePoint.AcademicPortal.DAL.SOLRATO
{
	/// <summary>
	/// Rows of the Tasks table. StatusID is 0 while a task is pending, then 1 when done, 2 on an
	/// error and 3 when its level is ignored.
	/// </summary>
	public class TasksDataTable : DataTable
	{
		public TasksDataTable() : base("Tasks")
		{
			Columns.Add("TaskID", typeof(int));
			Columns.Add("SPExecutionLevel", typeof(int));
			Columns.Add("SiteCode", typeof(string));
			Columns.Add("ParentSiteCode", typeof(string));
			Columns.Add("ActiveYear", typeof(string));
			Columns.Add("SPSiteTitle", typeof(string));
			Columns.Add("SPUser", typeof(string));
			Columns.Add("StatusID", typeof(int));
			Columns.Add("ExecutionMessage", typeof(string));
			Columns.Add("ExecutionNote", typeof(string));
		}

		protected override Type GetRowType()
		{
			return typeof(TasksRow);
		}

		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return new TasksRow(builder);
		}
	}

	public class TasksRow : DataRow
	{
		internal TasksRow(DataRowBuilder builder) : base(builder)
		{
		}

		/// <summary>
		/// The int getters unbox directly, so a DBNull in TaskID, SPExecutionLevel or StatusID
		/// throws InvalidCastException; the string getters use as, which turns DBNull into null.
		/// </summary>
		public int TaskID { get { return (int)this["TaskID"]; } }
		public int SPExecutionLevel { get { return (int)this["SPExecutionLevel"]; } }
		public string SiteCode { get { return this["SiteCode"] as string; } }
		public string ParentSiteCode { get { return this["ParentSiteCode"] as string; } }
		public string ActiveYear { get { return this["ActiveYear"] as string; } }
		public string SPSiteTitle { get { return this["SPSiteTitle"] as string; } }
		public string SPUser { get { return this["SPUser"] as string; } }
		public int StatusID { get { return (int)this["StatusID"]; } set { this["StatusID"] = value; } }
		public string ExecutionMessage { get { return this["ExecutionMessage"] as string; } set { this["ExecutionMessage"] = value; } }
		public string ExecutionNote { get { return this["ExecutionNote"] as string; } set { this["ExecutionNote"] = value; } }
	}
}
