/*
 * Per-session cache of a user's date settings, read from and written to user object properties
 * through SqlCommon. Instance returns the session's copy, replacing it when it is missing or dates
 * from an earlier day. A new copy, when daily change is on and the stored current date is not
 * today, sets the current date to today. It then sets a begin–end range ending today, starting a
 * month, a week or a day back according to the list period setting.
 */
using System;
using System.Web;

namespace Allabex.Web.ArmRuk
{
	[Serializable]
	public class UserSqlDates
	{
		String m_current;
		String m_begin;
		String m_end;
		String m_listShowPeriod;
		String m_changeDateEveryDay;
		/// <summary>
		/// Creation day, which Instance compares with today.
		/// </summary>
		DateTime m_day = DateTime.Today;

		#region Instance
		// даты у каждого пользователя (сеанса) свои; с новым днем читаются и пересчитываются заново
		public static UserSqlDates Instance
		{
			get
			{
				UserSqlDates dates = HttpContext.Current.Session["UserSqlDates"] as UserSqlDates;
				// For example, an object created yesterday is replaced, so every property is
				// reread and the range is recalculated.
				if (dates == null || dates.m_day != DateTime.Today)
					HttpContext.Current.Session["UserSqlDates"] = dates = new UserSqlDates();
				return dates;
			}
		}

		private UserSqlDates()
		{
			// Only the text "1" turns the daily update on; any other value, including null, leaves
			// the stored dates as they are.
			if (ChangeDateEveryDay != "1")
				return;

			String today = CustomDateTime.ConvertToYMD(DateTime.Today);
			// Compared as ConvertToYMD strings, so a stored date already equal to today skips the
			// update.
			if (today == Current)
				return;

			DateTime date = DateTime.Now;
			Current = today;
			// Only the first character counts, and an empty or null period makes this indexing
			// throw. For example, with '2' the range runs from seven days back to today. Any
			// unlisted character leaves date at now, so Begin equals End.
			switch (ListShowPeriod[0])
			{
				case '1':
					date = DateTime.Now.AddMonths(-1);
					break;
				case '2':
					date = DateTime.Now.AddDays(-7);
					break;
				case '3':
					date = DateTime.Now.AddDays(-1);
					break;
				case '4': // ВСЕ документы - нет смысла далее выполнять расчет диапазанов
					// Current has already been saved at this point, while Begin and End keep their
					// stored values.
					return;
			}

			Begin = CustomDateTime.ConvertToYMD(date);
			End = Current;
		}
		#endregion

		#region Properties
		public String Current
		{
			get
			{
				// Each getter reads its property once, on first use, and caches it. Each setter
				// updates the cache and saves the value.
				if (m_current == null)
				{
					m_current = SqlCommon.GetUserObjectPropertyValue("NASTR_RASH_DATE", "DATE_VALUE");
				}
				return m_current;
			}
			set
			{
				m_current = value;
				SqlCommon.SetObjectPropertyValue("NASTR_RASH_DATE", "DATE_VALUE", value);
			}
		}

		public String Begin
		{
			get
			{
				if (m_begin == null)
				{
					m_begin = SqlCommon.GetUserObjectPropertyValue("NASTR_BEGIN_DATE", "DATE_VALUE");
				}
				return m_begin;
			}
			set
			{
				m_begin = value;
				SqlCommon.SetObjectPropertyValue("NASTR_BEGIN_DATE", "DATE_VALUE", value);
			}
		}
		public String End
		{
			get
			{
				if (m_end == null)
				{
					m_end = SqlCommon.GetUserObjectPropertyValue("NASTR_END_DATE", "DATE_VALUE");
				}
				return m_end;
			}
			set
			{
				m_end = value;
				SqlCommon.SetObjectPropertyValue("NASTR_END_DATE", "DATE_VALUE", value);
			}
		}
		public String ListShowPeriod
		{
			get
			{
				if (m_listShowPeriod == null)
				{
					m_listShowPeriod = SqlCommon.GetUserObjectPropertyValue("NASTR_SHOW_DOC_SPISOK", "CASE_VALUE");
				}
				return m_listShowPeriod;
			}
			set
			{
				m_listShowPeriod = value;
				SqlCommon.SetObjectPropertyValue("NASTR_SHOW_DOC_SPISOK", "CASE_VALUE", value);
			}
		}
		public String ChangeDateEveryDay
		{
			get
			{
				if (m_changeDateEveryDay == null)
				{
					m_changeDateEveryDay = SqlCommon.GetUserObjectPropertyValue("NASTR_RASH_CHANGE_DATE", "BIT_VALUE");
				}
				return m_changeDateEveryDay;
			}
			set
			{
				// Unlike the other setters, this one saves before caching, so a failed save leaves
				// the cached value unchanged.
				SqlCommon.SetObjectPropertyValue("NASTR_RASH_CHANGE_DATE", "BIT_VALUE", value);
				m_changeDateEveryDay = value;
			}
		}
		#endregion
	}
}
