using System;
using System.Linq;
using Npgsql;
using Pelvavan.SharePoint.AcademicPortal.DAL.SOLRATO;

namespace Pelvavan.SharePoint.AcademicPortal.BLL
{
	/// <summary>
	/// The tasks that AWASG carries out, kept in the portal's database.
	/// </summary>
	public class AWTimerJobsBLL
	{
		private string _connectionString;

		public AWTimerJobsBLL(string connectionString)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// At most count pending tasks whose SPExecutionLevel is in the comma-separated list, in
		/// table order.
		/// </summary>
		public TasksDataTable GetTasks(int count, string spExecutionLevels)
		{
			TasksDataTable table = new TasksDataTable();
			using (NpgsqlConnection conn = new NpgsqlConnection(_connectionString))
			using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(
				"select * from Tasks where StatusID = 0 and SPExecutionLevel = any(@levels) order by TaskID limit @count", conn))
			{
				adapter.SelectCommand.Parameters.AddWithValue("levels", spExecutionLevels.Split(',').Select(int.Parse).ToArray());
				adapter.SelectCommand.Parameters.AddWithValue("count", count);
				adapter.Fill(table);
			}
			return table;
		}

		/// <summary>
		/// Writes each row's StatusID, ExecutionMessage and ExecutionNote back, batchSize rows to a
		/// transaction.
		/// </summary>
		public void TasksBatchUpdate(TasksDataTable table, int batchSize)
		{
			TasksRow[] rows = table.Rows.Cast<TasksRow>().ToArray();
			using (NpgsqlConnection conn = new NpgsqlConnection(_connectionString))
			{
				conn.Open();
				for (int first = 0; first < rows.Length; first += batchSize)
				{
					using (NpgsqlTransaction transaction = conn.BeginTransaction())
					{
						foreach (TasksRow row in rows.Skip(first).Take(batchSize))
						{
							using (NpgsqlCommand cmd = new NpgsqlCommand(
								"update Tasks set StatusID = @status, ExecutionMessage = @message, ExecutionNote = @note where TaskID = @id", conn, transaction))
							{
								cmd.Parameters.AddWithValue("status", row.StatusID);
								cmd.Parameters.AddWithValue("message", (object)row.ExecutionMessage ?? DBNull.Value);
								cmd.Parameters.AddWithValue("note", (object)row.ExecutionNote ?? DBNull.Value);
								cmd.Parameters.AddWithValue("id", row.TaskID);
								cmd.ExecuteNonQuery();
							}
						}
						transaction.Commit();
					}
				}
			}
			table.AcceptChanges();
		}

		/// <summary>
		/// Runs the database's distribution step: the queued tasks become pending tasks.
		/// </summary>
		public void TaskDistributor()
		{
			using (NpgsqlConnection conn = new NpgsqlConnection(_connectionString))
			using (NpgsqlCommand cmd = new NpgsqlCommand("select TaskDistributor()", conn))
			{
				conn.Open();
				cmd.ExecuteNonQuery();
			}
		}
	}
}
