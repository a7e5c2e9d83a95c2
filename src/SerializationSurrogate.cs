/*
 * Writes an object's serializable fields one by one. DataTable and DataSet values are handed to
 * SerializerData under a fresh key, and only that key is written. Reading reverses this: keyed
 * fields are fetched back through SerializerData, other fields are read and converted to their
 * declared type, and all values are put back into the object.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Allabex.Web.ArmRuk
{
    public sealed class SerializationSurrogate : ISerializationSurrogate
    {
        /// <summary>
        /// Делает объект сериализуемым
        /// </summary>
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            MemberInfo[] members = FormatterServices.GetSerializableMembers(obj.GetType());
            object[] data = FormatterServices.GetObjectData(obj, members);
            for (int i = 0; i < members.Length; i++)
            {
                string name = members[i].Name;

                // The exact type check means classes derived from DataTable or DataSet are written
                // inline, like any other value.
                if (data[i] != null)
                if ((data[i].GetType() == typeof(System.Data.DataTable)) || (data[i].GetType() == typeof(System.Data.DataSet)))
                {
                    // The key is the member name, an underscore and 32 hex digits. Every call
                    // makes a new key, so the same table written twice is stored twice.
                    string key = string.Format("{0}_{1}", name, Guid.NewGuid().ToString("N"));
                    SerializerData.SerializeData(key, data[i]);
                    info.AddValue(name, key);
                    continue;
                }
                info.AddValue(name, data[i]);
            }

        }

        /// <summary>
        /// Производит десириализацию
        /// </summary>
        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            try
            {

                MemberInfo[] members = FormatterServices.GetSerializableMembers(obj.GetType());
                object[] data = new object[members.Length];
                for (int i = 0; i < members.Length; i++)
                {
                    // GetSerializableMembers returns fields, which is what makes this cast hold.
                    FieldInfo m = (FieldInfo)members[i];
                    object o = null;

                    // Reading chooses by the declared field type, while writing chooses by the
                    // runtime type of the value. The two agree when a field declared as DataTable
                    // or DataSet holds exactly that type.
                    if (m.FieldType == typeof(System.Data.DataTable) || m.FieldType == typeof(System.Data.DataSet))
                    {
                        o = info.GetValue(members[i].Name, typeof(string));
                        if (o != null)
                            data[i] = SerializerData.DeserializeData(o.ToString());
                    }
                    else
                    {
                        o = info.GetValue(members[i].Name, m.FieldType);
                        // ChangeType returns the value as is when it already has the target type.
                        // Otherwise the value must implement IConvertible.
                        data[i] = Convert.ChangeType(o, m.FieldType);
                    }
                }
                return FormatterServices.PopulateObjectMembers(obj, members, data);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
