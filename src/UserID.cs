/*
 * Serializable holder for the signed-in user's connection and identity values, mirrored in session
 * state. The constructor copies server, database, name, uid and pass from the session keys when a
 * session exists. Each string setter writes its new value back under the same key. The PDA and
 * iPhone flags live only in the object.
 */
using System;
using System.Web;

namespace Allabex.Web.ArmRuk
{
	[Serializable]
	public class UserID
	{
		private bool isPDA;
		private bool isIPhone;
		private string server = "";
		private string database = "";
		private string name = "";
		private string uid = "";
		private string pass = "";

		public UserID()
		{
			// Without a session every string field keeps its "" default.
			if (HttpContext.Current.Session != null)
			{
				// A missing or non-string session entry yields "" rather than null.
				server = HttpContext.Current.Session["server"] is string ? (string)HttpContext.Current.Session["server"] : "";
				database = HttpContext.Current.Session["database"] is string ? (string)HttpContext.Current.Session["database"] : "";
				name = HttpContext.Current.Session["name"] is string ? (string)HttpContext.Current.Session["name"] : "";
				uid = HttpContext.Current.Session["uid"] is string ? (string)HttpContext.Current.Session["uid"] : "";
				pass = HttpContext.Current.Session["pass"] is string ? (string)HttpContext.Current.Session["pass"] : "";
			}
		}

		public String Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				// Setters need a live session, and must use the same key names the constructor
				// reads.
				HttpContext.Current.Session["name"] = name;
			}
		}

		public String UID
		{
			get
			{
				return uid;
			}
			set
			{
				uid = value;
				HttpContext.Current.Session["uid"] = uid;
			}
		}


		public String Password
		{
			get
			{
				return pass;
			}
			set
			{
				pass = value;
				HttpContext.Current.Session["pass"] = pass;
			}
		}

		public String DataBase
		{
			get
			{
				return database;
			}
			set
			{
				database = value;
				HttpContext.Current.Session["database"] = database;
			}
		}

		public String SqlServer
		{
			get
			{
				return server;
			}
			set
			{
				server = value;
				HttpContext.Current.Session["server"] = server;
			}
		}

		public bool IsPDA
		{
			get
			{
				return isPDA;
			}
			set
			{
				// Unlike the string values, this flag is not stored in the session.
				isPDA = value;
			}
		}

		public bool IsIPhone
		{
			get
			{
				return isIPhone;
			}
			set
			{
				isIPhone = value;
			}
		}

	}
}
