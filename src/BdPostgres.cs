using System;
using System.Data;
using Npgsql;


namespace TalbeNex
{
	/// <summary>
	/// The calendar database (webcal_* tables, see schema.sql). Dates are int yyyymmdd and times
	/// int hhmmss (-1: all day). Results come back as DataTables whose column order callers rely on.
	/// </summary>
	public class BdPostgres
	{
		private NpgsqlConnection conn;
		private Utilitarios u = new Utilitarios();

		public BdPostgres()
		{
		}

		/// <summary>
		/// Opens the connection to the server in the settings; throws when it can't.
		/// </summary>
		public void connect()
		{
			conn = new NpgsqlConnection("Host=" + u.getServerHKCU() + ";Port=5432;Database=webcal;Username=webcal;Password=webcal");
			conn.Open();
		}

		public void disconect()
		{
			conn.Close();
		}

		public DataTable askDataSet(string sql)
		{
			return query(sql);
		}

		/// <summary>
		/// The calendars login assists: column 0 the owner's login.
		/// </summary>
		public DataTable getAssistente(string login)
		{
			return query("select cal_boss from webcal_asst where cal_assistant = @p0", login);
		}

		/// <summary>
		/// Column 0 the permission (WALL, WOWN or READ) login has on owner's calendar.
		/// </summary>
		public DataTable getPermissoes(string owner, string login)
		{
			return query("select cal_permission from webcal_asst where cal_boss = @p0 and cal_assistant = @p1", owner, login);
		}

		public DateTime datetimePostgreSQL()
		{
			return (DateTime)query("select localtimestamp").Rows[0][0];
		}

		/// <summary>
		/// Stamps the server's now as login's last sync.
		/// </summary>
		public void setNowDataSincroByUser(string login)
		{
			DateTime now = datetimePostgreSQL();
			query("insert into webcal_sincro values (@p0, @p1, @p2) on conflict (cal_login) do update set cal_date = excluded.cal_date, cal_time = excluded.cal_time", login, u.retornaData(now), u.retornaTime(now));
		}

		/// <summary>
		/// Column 1 the date and column 2 the time of login's last sync.
		/// </summary>
		public DataTable getSincrodateByUser(string login)
		{
			return query("select * from webcal_sincro where cal_login = @p0", login);
		}

		/// <summary>
		/// The entries user takes part in, modified on or after date.
		/// </summary>
		public DataTable getAllAppointmentsByUser(string user, int date)
		{
			return query("select e.* from webcal_entry e join webcal_entry_user eu on eu.cal_id = e.cal_id where eu.cal_login = @p0 and e.cal_mod_date >= @p1", user, date);
		}

		public DataTable getAppointmentsByCalId(int cal_id)
		{
			return query("select * from webcal_entry where cal_id = @p0", cal_id);
		}

		/// <summary>
		/// login's webcal_entry_user row: column 2 the status.
		/// </summary>
		public DataTable getEntryUserByCal_id(int cal_id, string login)
		{
			return query("select * from webcal_entry_user where cal_id = @p0 and cal_login = @p1", cal_id, login);
		}

		public DataTable getCalSatusByCal_idAndUser(int cal_id, string user)
		{
			return query("select cal_status from webcal_entry_user where cal_id = @p0 and cal_login = @p1", cal_id, user);
		}

		public DataTable getParticipantesByCal_id(int cal_id)
		{
			return query("select cal_login from webcal_entry_user where cal_id = @p0", cal_id);
		}

		/// <summary>
		/// The webcal_entry_user rows linked to an Outlook EntryID.
		/// </summary>
		public DataTable getEntryUserByIdOutlook(string entryID)
		{
			return query("select * from webcal_entry_user where cal_id_outlook = @p0", entryID);
		}

		/// <summary>
		/// Column 2 the location.
		/// </summary>
		public DataTable getLocationByCal_id(int cal_id)
		{
			return query("select cal_id, cal_name, cal_data from webcal_site_extras where cal_id = @p0 and cal_name = 'Location'", cal_id);
		}

		/// <summary>
		/// Column 5 the minutes before start.
		/// </summary>
		public DataTable getReminderByCal_id(int cal_id)
		{
			return query("select * from webcal_site_extras where cal_id = @p0 and cal_name = 'Reminder'", cal_id);
		}

		/// <summary>
		/// Column 1 the type, 2 the end, 3 the frequency, 4 the days.
		/// </summary>
		public DataTable getRecurrentByCal_id(int cal_id)
		{
			return query("select * from webcal_entry_repeats where cal_id = @p0", cal_id);
		}

		public DataTable getRecurrentExceptionsByCal_id(int cal_id)
		{
			return query("select cal_date from webcal_entry_repeats_not where cal_id = @p0", cal_id);
		}

		/// <summary>
		/// Column 2 the name of the category user gave the entry.
		/// </summary>
		public DataTable getCategoriesByCal_idUser(int cal_id, string user)
		{
			return query("select c.* from webcal_entry_user eu join webcal_categories c on c.cat_id = eu.cal_category where eu.cal_id = @p0 and eu.cal_login = @p1", cal_id, user);
		}

		/// <summary>
		/// First and last name; empty when the user is not in webcal_user.
		/// </summary>
		public string getNameByUserInIPBox(string user)
		{
			DataTable dt = query("select concat_ws(' ', cal_firstname, cal_lastname) from webcal_user where cal_login = @p0", user);
			if (dt.Rows.Count == 0)
				return "";
			return (string)dt.Rows[0][0];
		}

		/// <summary>
		/// Adds the item as a new entry in user's calendar, with user as organiser, then stores the
		/// new cal_id and the entry's modification time in the item's "calid" and "LastModification"
		/// properties and saves the item.
		/// </summary>
		public void insertAppointmentByUser(string user, Outlook.AppointmentItem item)
		{
			int cal_id;
			object[] values = entryValues(item, u.getLoginHKCU());
			using (NpgsqlTransaction t = conn.BeginTransaction())
			{
				cal_id = (int)query("insert into webcal_entry (cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_priority, cal_type, cal_access, cal_name, cal_description, cal_create_by) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10) returning cal_id", values).Rows[0][0];
				query("insert into webcal_entry_user (cal_id, cal_login, cal_status, cal_id_outlook) values (@p0, @p1, 'O', @p2)", cal_id, user, item.EntryID);
				writeExtras(cal_id, item);
				t.Commit();
			}
			item.UserProperties.Add("calid", Outlook.OlUserPropertyType.olNumber, Type.Missing, Type.Missing);
			item.UserProperties["calid"].Value = cal_id;
			item.UserProperties.Add("LastModification", Outlook.OlUserPropertyType.olDateTime, Type.Missing, Type.Missing);
			item.UserProperties["LastModification"].Value = u.parseData((int)values[2], (int)values[3]);
			item.Save();
		}

		/// <summary>
		/// Writes the item over the entry its calid names. The item is not saved.
		/// </summary>
		public void updateAppointmentByUser(string user, Outlook.AppointmentItem item)
		{
			int cal_id = Convert.ToInt32(item.UserProperties["calid"].Value);
			using (NpgsqlTransaction t = conn.BeginTransaction())
			{
				query("update webcal_entry set cal_date = @p0, cal_time = @p1, cal_mod_date = @p2, cal_mod_time = @p3, cal_duration = @p4, cal_priority = @p5, cal_type = @p6, cal_access = @p7, cal_name = @p8, cal_description = @p9 where cal_id = @p10", entryValues(item, cal_id));
				writeExtras(cal_id, item);
				t.Commit();
			}
		}

		public void deleteAppointmentByUser(string user, Outlook.AppointmentItem item)
		{
			deleteAppointmentByUserAndCalId(user, Convert.ToInt32(item.UserProperties["calid"].Value));
		}

		/// <summary>
		/// Takes the entry out of user's calendar; the entry and its rows go when no participant is left.
		/// </summary>
		public void deleteAppointmentByUserAndCalId(string user, int cal_id)
		{
			query("delete from webcal_entry_user where cal_id = @p0 and cal_login = @p1", cal_id, user);
			if (getParticipantesByCal_id(cal_id).Rows.Count == 0)
			{
				query(deleteExtras + "delete from webcal_entry where cal_id = @p0", cal_id);
			}
		}

		public void resetAllIdOutlookByUser(string user)
		{
			query("update webcal_entry_user set cal_id_outlook = null where cal_login = @p0", user);
		}

		//-------------------------------auxiliares------------------------------------------

		private const string deleteExtras = "delete from webcal_site_extras where cal_id = @p0; delete from webcal_entry_repeats where cal_id = @p0; delete from webcal_entry_repeats_not where cal_id = @p0; ";

		/// <summary>
		/// Runs sql with values as @p0, @p1… (null as SQL null) and returns its rows.
		/// </summary>
		private DataTable query(string sql, params object[] values)
		{
			DataTable dt = new DataTable();
			using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
			{
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
				new NpgsqlDataAdapter(cmd).Fill(dt);
			}
			return dt;
		}

		/// <summary>
		/// The item's webcal_entry values from cal_date to cal_description, modified now (server
		/// time), then last.
		/// </summary>
		private object[] entryValues(Outlook.AppointmentItem item, object last)
		{
			DateTime now = datetimePostgreSQL();
			int time = u.retornaTime(item.Start);
			if (item.AllDayEvent)
				time = -1;
			int priority = 2;
			if (item.Importance == Outlook.OlImportance.olImportanceLow)
				priority = 1;
			else if (item.Importance == Outlook.OlImportance.olImportanceHigh)
				priority = 3;
			return new object[] { u.retornaData(item.Start), time, u.retornaData(now), u.retornaTime(now), item.Duration, priority,
				item.IsRecurring ? "M" : "E", item.Sensitivity == Outlook.OlSensitivity.olPrivate ? "R" : "P", item.Subject, item.Body, last };
		}

		/// <summary>
		/// Rewrites the entry's location, reminder, repeats and repeats_not rows from the item.
		/// </summary>
		private void writeExtras(int cal_id, Outlook.AppointmentItem item)
		{
			query(deleteExtras, cal_id);
			if (!String.IsNullOrEmpty(item.Location))
				query("insert into webcal_site_extras (cal_id, cal_name, cal_data) values (@p0, 'Location', @p1)", cal_id, item.Location);
			if (item.ReminderSet)
				query("insert into webcal_site_extras (cal_id, cal_name, cal_data) values (@p0, 'Reminder', @p1)", cal_id, item.ReminderMinutesBeforeStart.ToString());
			if (!item.IsRecurring)
				return;
			Outlook.RecurrencePattern rp = item.GetRecurrencePattern();
			string type = "daily";
			switch (rp.RecurrenceType)
			{
				case Outlook.OlRecurrenceType.olRecursWeekly: type = "weekly"; break;
				case Outlook.OlRecurrenceType.olRecursMonthly: type = "monthlyByDate"; break;
				case Outlook.OlRecurrenceType.olRecursMonthNth: type = "monthlyByDay"; break;
				case Outlook.OlRecurrenceType.olRecursYearly: type = "yearly"; break;
			}
			int end = 0;
			if (!rp.NoEndDate)
				end = u.retornaData(rp.PatternEndDate);
			query("insert into webcal_entry_repeats values (@p0, @p1, @p2, @p3, @p4)", cal_id, type, end, rp.Interval, u.retornaStrBits((int)rp.DayOfWeekMask));
			// Deleted occurrences become dates on which the series does not occur.
			for (int i = 1; i <= rp.Exceptions.Count; i++)
			{
				if (rp.Exceptions[i].Deleted)
					query("insert into webcal_entry_repeats_not values (@p0, @p1)", cal_id, u.retornaData(rp.Exceptions[i].OriginalDate));
			}
		}
	}
}
