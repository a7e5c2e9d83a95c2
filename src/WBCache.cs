/*
 * Stores objects per ASP.NET session in one of three places, chosen by the CACHE_MODE app setting
 * on every call: Session, the application Cache, or files under TempPath\CACHES\DATA\<SessionID>.
 * Set writes to the chosen stores and Get reads from them. Modes 1 and 2 refill memory from the
 * file when the memory copy is missing. DataTable and DataSet objects go through SerializerData.
 * Other objects go through BinaryFormatter with a surrogate selector built once per session.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Reflection;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Configuration;

namespace Allabex.Web.ArmRuk
{
	public class WBCache
	{
		#region CachePath

		private static int CacheMode
		{
			get
			{
				// A missing setting gives Convert.ToInt32(null) = 0, which is Session only. The
				// mode is re-read on every call, so an object Set under one mode may not be found
				// by Get under another.
				int mode = Convert.ToInt32(ConfigurationManager.AppSettings["CACHE_MODE"]);
				return mode;
			}
		}


		public static string Path(string cacheKey)
		{
			// Creating the session folder here means every file read or write can assume the
			// folder exists.
			string cachePath = string.Format("{0}\\CACHES\\DATA\\{1}", Base.Vars.TempPath, HttpContext.Current.Session.SessionID);
			if (!Directory.Exists(cachePath))
				Directory.CreateDirectory(cachePath);

			return string.Format("{0}/{1}", cachePath, cacheKey);
		}

		// ключ в объекте Cache: у каждого сеанса свой, как и папка файлов
		private static string SessionKey(string cacheKey)
		{
			// The Cache object is shared by all sessions, so the SessionID prefix keeps one
			// session's entries from replacing another's.
			return HttpContext.Current.Session.SessionID + "_" + cacheKey;
		}

		#endregion

		//Установить объект в Cache
		public static void Set(Object obj, string cacheKey)
		{
			switch (CacheMode)
			{
				case 0:
					// Используя объект Session
					HttpContext.Current.Session[cacheKey] = obj;
					break;
				case 1:
					// Используем совместно объект Session и файл
					HttpContext.Current.Session[cacheKey] = obj;
					SerializeObjectToFile(cacheKey, obj);
					break;
				case 2:
					// Используем совместно объект Cache и файл
					HttpContext.Current.Cache[SessionKey(cacheKey)] = obj;
					SerializeObjectToFile(cacheKey, obj);
					break;
				case 3:
					// Сохраняем в файл
					SerializeObjectToFile(cacheKey, obj);
					break;
				// Any other mode stores nothing, and Get returns null for it.
				default:
					break;
			}	
		}

		// Получить объект из Cache
		public static object Get(string cacheKey)
		{
			switch (CacheMode)
			{
				case 0:
					return HttpContext.Current.Session[cacheKey];
				case 1:
					if(HttpContext.Current.Session[cacheKey]==null)
						HttpContext.Current.Session[cacheKey] =  DeserializedObjectFromFile(cacheKey);
					return HttpContext.Current.Session[cacheKey];
				case 2:
					if(HttpContext.Current.Cache[SessionKey(cacheKey)]==null)
					{
						object cached = DeserializedObjectFromFile(cacheKey);
						if (cached != null)
							HttpContext.Current.Cache[SessionKey(cacheKey)] = cached;
					}
					return HttpContext.Current.Cache[SessionKey(cacheKey)];
				case 3:
					return DeserializedObjectFromFile(cacheKey);
				default:
					break;
			}
			return null;
		}

		// Сериализовать объект в файл
		private static void SerializeObjectToFile(string fileName, object obj)
		{
			// A null object writes no file.
			if (obj == null) return;
			if (obj.GetType() == typeof(DataTable) || obj.GetType() == typeof(DataSet))
			{
				SerializerData.SerializeData(fileName, obj);
				return;
			}

			IFormatter formatter = new BinaryFormatter();
			SurrogateSelector ss = WBCache.GetSurrogateSelector();
			formatter.SurrogateSelector = ss;	

			using (FileStream fs = new FileStream(WBCache.Path(fileName), FileMode.Create, FileAccess.Write))
			{
				formatter.Serialize(fs, obj);
				fs.Close();
			}
		}

		// Восстановить объект из файла
		private static object DeserializedObjectFromFile(string fileName)
		{
			// When a dt_ or ds_ file exists for the key, the key is handed to SerializerData
			// rather than read here. A missing plain file gives null.
			if (System.IO.File.Exists(Path(string.Format("dt_{0}", fileName))) ||
				System.IO.File.Exists(Path(string.Format("ds_{0}", fileName))))
			{
				return SerializerData.DeserializeData(fileName);
			}

			IFormatter formatter = new BinaryFormatter();
			SurrogateSelector ss = WBCache.GetSurrogateSelector();
			formatter.SurrogateSelector = ss;	
			
			string path = WBCache.Path(fileName);
			if (!File.Exists(path))
				return null;

			FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
			object obj = formatter.Deserialize(fs);
			fs.Close();
			return obj;
		}

		// Получить суррогата. Vопрос о отдельном SurrogateSelector для данных и обычных классов открыт
		private static SurrogateSelector GetSurrogateSelector()
		{
			if (HttpContext.Current.Session["SurrogateSelector"] != null)
				return HttpContext.Current.Session["SurrogateSelector"] as SurrogateSelector;

			SurrogateSelector ss = new SurrogateSelector();

			Type[] types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes();
			foreach (Type type in types)
			{
				// A surrogate is registered for serializable classes in the
				// Base.Constants.Namespace namespace that have a DataTable or DataSet among their
				// serializable fields. Maps, with its DataTable fields, qualifies when it is in
				// that namespace.
				if (type.IsClass && type.IsSerializable && type.Namespace.CompareTo(Base.Constants.Namespace) == 0)
				{
					bool isSerializationSurrogate = false;

					// получаем массив членов Type, который должны быть сериализованы:
					// у каждого такого типа проверяем член на наличие DataTable и DataSet, что бы использовать 
					// их с суррогатами
					MemberInfo[] serMembers = FormatterServices.GetSerializableMembers(type);
					// The FieldInfo cast relies on GetSerializableMembers returning fields.
					foreach (MemberInfo smbr in serMembers)
						if (((FieldInfo)smbr).FieldType == typeof(System.Data.DataTable) ||
							((FieldInfo)smbr).FieldType == typeof(System.Data.DataSet))
						{
							isSerializationSurrogate = true;
							break;
						}
				
					if(isSerializationSurrogate)
						ss.AddSurrogate(type, new StreamingContext(StreamingContextStates.All),
							new SerializationSurrogate());
				}
			}
			
			// Kept in Session, so the assembly is scanned with reflection once per session.
			HttpContext.Current.Session["SurrogateSelector"] = ss;

			return ss;
		}
	}
}
