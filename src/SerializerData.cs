/*
 * Saves a DataSet or DataTable as XML, with its schema, in a cache file named by WBCache.Path from
 * ds_ or dt_ plus the key, and reads it back. DeserializeData tries the ds_ file first, so a key
 * saved both ways returns the DataSet; when neither file exists it returns null.
 */
using System;
using System.Data;
using System.IO;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Сохранение DataTable и DataSet в файлы кэша (dt_ключ, ds_ключ) и их восстановление
    /// </summary>
    public class SerializerData
    {
        public static void SerializeData(string key, object obj)
        {
            DataSet ds = obj as DataSet;
            if (ds != null)
            {
                ds.WriteXml(WBCache.Path("ds_" + key), XmlWriteMode.WriteSchema);
                return;
            }
            // Any object that is not a DataSet is cast here, so other types throw
            // InvalidCastException.
            DataTable dt = (DataTable)obj;
            // DataTable.WriteXml throws when TableName is empty, which is why a name is set first.
            if (string.IsNullOrEmpty(dt.TableName))
                dt.TableName = "Table";
            dt.WriteXml(WBCache.Path("dt_" + key), XmlWriteMode.WriteSchema);
        }

        public static object DeserializeData(string key)
        {
            if (File.Exists(WBCache.Path("ds_" + key)))
            {
                DataSet ds = new DataSet();
                ds.ReadXml(WBCache.Path("ds_" + key), XmlReadMode.ReadSchema);
                return ds;
            }
            if (File.Exists(WBCache.Path("dt_" + key)))
            {
                DataTable dt = new DataTable();
                dt.ReadXml(WBCache.Path("dt_" + key));
                return dt;
            }
            return null;
        }
    }
}
