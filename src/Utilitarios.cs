/*
 * Converts between DateTime values and packed integers (dates as yyyymmdd, times as hhmmss), turns
 * an integer's low seven bits into a 'y'/'n' string, reads and writes whole text files, resolves a
 * host name, and stores or reads string settings in one subkey under HKCU\Software. Each registry
 * setter and getter pair shares a value name, so a getter returns what the matching setter last
 * stored. Setters report failures in a message box through escreve, while getters return the
 * literal "error" instead. The integer forms built by retornaData and retornaTime are the same
 * layouts that parseData splits apart.
 */
using System;
using System.Data;
using System.Net;
using Microsoft.Win32;


namespace TalbeNex
{
	public class Utilitarios
	{
		public Utilitarios()
		{
		}

		/// <summary>
		/// Splits a yyyymmdd integer with integer arithmetic: date / 10000 is the year, (date %
		/// 10000) / 100 the month and date % 100 the day, and joins them as "d/M/yyyy".
		/// Out-of-range parts such as month 13 make ParseExact throw a FormatException.
		/// </summary>
		public DateTime parseData(int date, int time)
		{
			int year = date / 10000;
			int rest = (date % 10000);
			int month = (rest / 100);
			// Taking date % 100 directly gives the same day as rest % 100, because 10000 is a
			// multiple of 100.
			int day = (date % 100);

			String dateSTR = day + "/" + month + "/" + year;

			// A time of 0 or less is treated as no time, so the result is midnight and only the
			// "d/M/yyyy" format can match.
			if (time > 0)
			{
				//      hh  :  mm  : ss
				int hour = time / 10000;
				// Worked example: 93005 gives hour 9, rest2 3005, minute 30 and second 5, appended
				// as "9:30:5", which "H:m:s" accepts because single digits are allowed.
				int rest2 = (time % 10000);
				int minute = (rest2 / 100);
				int second = (time % 100);
				dateSTR = dateSTR + " " + hour + ":" + minute + ":" + second;
			}

			// The day/month/year order built above is read as such whatever the current culture.
			DateTime result = DateTime.ParseExact(dateSTR, new String[] { "d/M/yyyy", "d/M/yyyy H:m:s" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);

			return result;
		}

		/// <summary>
		/// Uses the same yyyymmdd split as parseData but never adds a time, so the result is always
		/// midnight of that day.
		/// </summary>
		public DateTime parseDataSemTime(int date)
		{
			int year = date / 10000;
			int rest = (date % 10000);
			int month = (rest / 100);
			int day = (date % 100);

			String dateSTR = day + "/" + month + "/" + year;

			DateTime result = DateTime.ParseExact(dateSTR, "d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);

			return result;
		}

		/// <summary>
		/// Convert.ToDateTime parses "h:m:s" with the current culture and fills the date part with
		/// today's date, unlike parseData's culture-invariant ParseExact.
		/// </summary>
		public DateTime parseTimeSemData(int time)
		{
			int hour = time / 10000;
			int rest2 = (time % 10000);
			int minute = (rest2 / 100);
			int second = (time % 100);
			String timeStr= hour + ":" + minute + ":" + second;

			DateTime result = Convert.ToDateTime(timeStr);

			return result;
		}

		/// <summary>
		/// Builds yyyymmdd by zero-padding month and day to two digits, so month 3 and day 5 become
		/// "0305" and the result is year * 10000 + 305, the form parseData splits back.
		/// </summary>
		public int retornaData(DateTime date)
		{
			String d = date.Year.ToString();
			//mes
			if (date.Month < 10)
				d = d + "0" + date.Month.ToString();
			else
				d = d + date.Month.ToString();

			//dia
			if (date.Day < 10)
				d = d + "0" + date.Day.ToString();
			else
				d = d + date.Day.ToString();

			int retorno = Convert.ToInt32(d);
			return retorno;
		}

		/// <summary>
		/// Pads each field to two digits and converts the result, so 09:30:05 becomes "093005" and
		/// then 93005, with the leading zero lost. Milliseconds are dropped.
		/// </summary>
		public int retornaTime(DateTime date)
		{
			String d = "";
			int hour = date.Hour;
			int minutes = date.Minute;
			int seconds = date.Second;

			//hora
			if (hour < 10)
				d = "0" + hour.ToString();
			else
				d = hour.ToString();

			//minutos
			if (minutes < 10)
				d = d + "0" + minutes.ToString();
			else
				d = d + minutes.ToString();

			//segundos
			if (seconds < 10)
				d = d + "0" + seconds.ToString();
			else
				d = d + seconds.ToString();

			int retorno = Convert.ToInt32(d);
			return retorno;
		}

		/// <summary>
		/// Builds exactly the same hhmmss value as retornaTime.
		/// </summary>
		public int retornaTimeComSegundos(DateTime date)
		{
			String d = "";
			int hour = date.Hour;
			int minutes = date.Minute;
			int seconds = date.Second;

			//hora
			if (hour < 10)
				d = "0" + hour.ToString();
			else
				d = hour.ToString();

			//minutos
			if (minutes < 10)
				d = d + "0" + minutes.ToString();
			else
				d = d + minutes.ToString();

			//segundos
			if (seconds < 10)
				d = d + "0" + seconds.ToString();
			else
				d = d + seconds.ToString();

			int retorno = Convert.ToInt32(d);
			return retorno;
		}

		/// <summary>
		/// Subtracts powers of two from 64 down to 1 and writes 'y' when the power fits, building
		/// the string most significant first. The second loop reverses it so index 0 stands for 1.
		/// Worked example: n = 5 gives "nnnnyny", returned as "ynynnnn".
		/// </summary>
		public String retornaStrBits(int n)
		{
			string bits = "";
			int ctr = 6;
			while (ctr >= 0)
			{
				// Each power is subtracted at most once, so n of 128 or more comes out as all 'y',
				// and a negative n as all 'n'; the result is always seven characters.
				int rest = (n - ((int) System.Math.Pow(2, ctr)));
				if (rest >= 0)
				{
					bits = bits + 'y';
					n = rest;
					ctr--;
				}
				else
				{
					bits = bits + 'n';
					ctr--;
				}
			}
			string result=""; 
			for (int i = 6; i >= 0; i--) 
			{
				result = result + bits[i];              
			}
	
			//retorna a string
			return result;

		}

		/// <summary>
		/// Any existing file is deleted first, so the new text fully replaces it.
		/// </summary>
		public void escreveFich(String path, String text)
		{
			//Se o ficheiro existir remove
			if (System.IO.File.Exists(path))
			{
				System.IO.File.Delete(path);
			}
			//abre novo ficheiro
			using (System.IO.FileStream fs = System.IO.File.Create(path))
			{
				Byte[] info =
					new System.Text.UTF8Encoding(true).GetBytes(text);
				fs.Write(info, 0, info.Length);
			}

		}

		/// <summary>
		/// Joins all lines with their line breaks removed, so "a\nb" reads as "ab". A missing file
		/// gives "".
		/// </summary>
		public String readFile(String path)
		{
			string result = "";
			if (System.IO.File.Exists(path))
			{
				using (System.IO.StreamReader sr = System.IO.File.OpenText(path))
				{
					string line = "";
					while ((line = sr.ReadLine()) != null)
					{
						result = result + line;
					}
				}

			}
			return result;
		}

		/// <summary>
		/// Dns.Resolve failures propagate to the caller. The loop overwrites ipString each time, so
		/// only the last entry of AddressList is returned, and an empty list gives "".
		/// </summary>
		public String getIpByHostName(String hostString)
		{
			
			String ipString = "";
			
			IPHostEntry ipHost = Dns.Resolve(hostString);
			IPAddress[] addr = ipHost.AddressList;
			String[] nome = ipHost.Aliases;
			for(int i=0; i < addr.Length; i++)
			{
				ipString = addr[i].ToString();
			}			
			
			return ipString;
		}

		/// <summary>
		/// Same behaviour as readFile.
		/// </summary>
		public String readFileA(String path)
		{
			string result = "";
			if (System.IO.File.Exists(path))
			{
				using (System.IO.StreamReader sr = System.IO.File.OpenText(path))
				{
					string line = "";
					while ((line = sr.ReadLine()) != null)
					{
						result = result + line;
					}
				}

			}
			return result;
		}

		/// <summary>
		/// Same behaviour as readFile.
		/// </summary>
		public String readFileL(String path)
		{
			string result = "";
			if (System.IO.File.Exists(path))
			{
				using (System.IO.StreamReader sr = System.IO.File.OpenText(path))
				{
					string line = "";
					while ((line = sr.ReadLine()) != null)
					{
						result = result + line;
					}
				}

			}
			return result;
		}

		/// <summary>
		/// Shows str in a modal message box. The registry setters use it to report their caught
		/// errors.
		/// </summary>
		public void escreve(String str)
		{
			System.Windows.Forms.MessageBox.Show(str);
		}

		/// <summary>
		/// CreateSubKey opens HKCU\Software\WelroNo or creates it if absent. Errors are shown in a
		/// message box and not passed to the caller.
		/// </summary>
		public void setLoginHKCU(String login)
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				
				// Software is opened writable, and CreateSubKey returns the existing subkey or
				// creates it, so the first write needs no setup.
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				rkconector.SetValue("login", login);

				// Flush asks the registry to commit the change now instead of at some later point.
				rkconector.Flush();
				rk.Flush();

			}
			catch(Exception ex)
			{
				escreve("error setLoginHKCU: " + ex.Message + "->" + ex.Source.ToString());
			}
		}

		/// <summary>
		/// Same pattern as setLoginHKCU; the value name "assintente" must stay spelled as
		/// getAssistenteHKCU reads it.
		/// </summary>
		public void setAssistenteHKCU(String assist)
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				rkconector.SetValue("assintente", assist);
	
				rkconector.Flush();
				rk.Flush();

			}
			catch(Exception ex)
			{
				escreve("error setAssistenteHKCU: " + ex.Message + "->" + ex.Source.ToString());
			}
		}

		/// <summary>
		/// Same pattern as setLoginHKCU, storing under the value name "server".
		/// </summary>
		public void setServerHKCU(String serv)
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				rkconector.SetValue("server", serv);

				rkconector.Flush();
				rk.Flush();

			}
			catch(Exception ex)
			{
				escreve("error setServerHKCU: " + ex.Message + "->" + ex.Source.ToString());
			}
		}

		/// <summary>
		/// Same pattern as setLoginHKCU, storing under the value name "espacotempo".
		/// </summary>
		public void setEspacotempoHKCU(String etemp)
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				rkconector.SetValue("espacotempo", etemp);

				rkconector.Flush();
				rk.Flush();

			}
			catch(Exception ex)
			{
				escreve("error setAssistenteHKCU: " + ex.Message + "->" + ex.Source.ToString());
			}
		}

		/// <summary>
		/// Same pattern as setLoginHKCU, storing under the value name "timesincro".
		/// </summary>
		public void setTimesincroHKCU(String tsincro)
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				rkconector.SetValue("timesincro", tsincro);

				rkconector.Flush();
				rk.Flush();

			}
			catch(Exception ex)
			{
				escreve("error setAssistenteHKCU: " + ex.Message + "->" + ex.Source.ToString());
			}
		}

		/// <summary>
		/// Reading also creates the subkey if absent. A missing value makes GetValue return null,
		/// and ToString then throws, which the catch turns into "error", so callers cannot tell
		/// that apart from a stored "error".
		/// </summary>
		public String getLoginHKCU()
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				String login = rkconector.GetValue( "login" ).ToString();
				return login;
			}
			catch(Exception)
			{
				return "error";
			}
		}

		/// <summary>
		/// Same read pattern as getLoginHKCU for the value "assintente".
		/// </summary>
		public String getAssistenteHKCU()
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				String assist = rkconector.GetValue( "assintente" ).ToString();
				return assist;
			}
			catch(Exception)
			{
				return "error";
			}
		}

		/// <summary>
		/// Same read pattern as getLoginHKCU for the value "server".
		/// </summary>
		public String getServerHKCU()
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				String server = rkconector.GetValue( "server" ).ToString();
				return server;
			}
			catch(Exception)
			{
				return "error";
			}
		}

		/// <summary>
		/// Same read pattern as getLoginHKCU for the value "espacotempo".
		/// </summary>
		public String getEspacotempoHKCU()
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				String etemp = rkconector.GetValue( "espacotempo" ).ToString();
				return etemp;
			}
			catch(Exception)
			{
				return "error";
			}
		}

		/// <summary>
		/// Same read pattern as getLoginHKCU for the value "timesincro".
		/// </summary>
		public String getTimesincroHKCU()
		{
			try
			{
				RegistryKey rk = Registry.CurrentUser;
				RegistryKey rkconector = rk.OpenSubKey( "Software", true );
				rkconector= rkconector.CreateSubKey( "WelroNo" );
				String tsincro = rkconector.GetValue( "timesincro" ).ToString();
				return tsincro;
			}
			catch(Exception)
			{
				return "error";
			}
		}

		/// <summary>
		/// Overwrites filePathL with a fixed single-event iCalendar request; only the path depends
		/// on the caller.
		/// </summary>
		public void writeIcs(String filePathL)
		{
			System.IO.TextWriter icsLOCAW = new System.IO.StreamWriter(filePathL);

			icsLOCAW.WriteLine("BEGIN:VCALENDAR");
			icsLOCAW.WriteLine("PRODID:-//Microsoft Corporation//Outlook 11.0 MIMEDIR//EN");
			icsLOCAW.WriteLine("VERSION:2.0");
			icsLOCAW.WriteLine("METHOD:REQUEST");
			icsLOCAW.WriteLine("BEGIN:VEVENT");
			icsLOCAW.WriteLine("ATTENDEE;CN=user1name;ROLE=REQ-PARTICIPANT;RSVP=TRUE:MAILTO:user1@mail.example");
			icsLOCAW.WriteLine("ATTENDEE;CN=user3name;ROLE=REQ-PARTICIPANT;RSVP=TRUE:MAILTO:user3@mail.example");
			icsLOCAW.WriteLine("ORGANIZER:MAILTO:user1@mail.example");
			icsLOCAW.WriteLine("DTSTART:20060419T110000Z");
			icsLOCAW.WriteLine("DTEND:20060419T113000Z");
			icsLOCAW.WriteLine("TRANSP:OPAQUE");
			icsLOCAW.WriteLine("SEQUENCE:0");
			icsLOCAW.WriteLine("UID:040000008200E00074C5B7101A82E00800000000804DC3173262C6010000000000000000100");
			// The leading space marks an iCalendar folded line, so readers join it to the UID line
			// above.
			icsLOCAW.WriteLine(" 000000B5DBA2113C4D84FA82F0F83C37D6E6F");
			icsLOCAW.WriteLine("DTSTAMP:20060417T142254Z");
			icsLOCAW.WriteLine("SUMMARY:u3");
			icsLOCAW.WriteLine("PRIORITY:5");
			icsLOCAW.WriteLine("X-MICROSOFT-CDO-IMPORTANCE:1");
			icsLOCAW.WriteLine("CLASS:PUBLIC");
			icsLOCAW.WriteLine("END:VEVENT");
			icsLOCAW.WriteLine("END:VCALENDAR");

			// Close flushes the buffered lines to disk; an exception in an earlier write would
			// skip it.
			icsLOCAW.Close();
		}

	}
}
