/*
 * Counts the Jobs rows named AWASG that are flagged as running, on a connection opened and closed
 * within the one call.
 */
using System;
using Npgsql;

namespace Pelvavan.SharePoint.AcademicPortal.BLL
{
	public class AWASGFeatureBLL
	{
		private string _connectionString;

		public AWASGFeatureBLL(string connectionString)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// The number of AWASG jobs the database records as running.
		/// </summary>
		public int? GetActiveJobsCount()
		{
			using (NpgsqlConnection conn = new NpgsqlConnection(_connectionString))
			using (NpgsqlCommand cmd = new NpgsqlCommand("select count(*) from Jobs where JobName = @name and IsRunning", conn))
			{
				cmd.Parameters.AddWithValue("name", "AWASG");
				conn.Open();
				// count(*) returns a bigint, which Convert.ToInt32 narrows to an int, so the
				// nullable result never holds null here.
				return Convert.ToInt32(cmd.ExecuteScalar());
			}
		}
	}
}
