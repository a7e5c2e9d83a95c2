/*
 * Gives the Maps for object MAP_1, building it on first access and storing it through WBCache
 * under "Map".
 */
using System.Web;
using System.Data.SqlClient;
namespace Allabex.Web.ArmRuk
{
	public class MapManager
	{
		public static Maps Instance
		{
			get
			{
				Maps map;
				if (WBCache.Get("Map") != null)
					map = WBCache.Get("Map") as Maps;
				else
				{
					map = new Maps("MAP_1");
					WBCache.Set(map, "Map");
				}

				return map;
			}
		}
	}
}
