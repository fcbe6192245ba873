/*
 * Loads every screen attribute row in one query and maps each row to a ScreenAttribute holding the
 * short name, cinema id and screen number. A failed query throws, and an empty table gives an
 * empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Repository;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ScreenAttributeRepository : IGetAllRepository<ScreenAttribute>
    {
        private readonly Calrevel.Data.DCEngine _data;

        public ScreenAttributeRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<ScreenAttribute> GetAll()
        {
            DCList dataList = null;
            if (!(_data.GetList("SELECT * FROM tblScreenAttribute", ref dataList)))
            {
                throw new Exception(string.Format("Could not load list of ScreenAttributes. Consult DCEngine error logs for details"));
            }
            // All rows are copied into a List before the using block disposes the DCList, so the
            // returned IQueryable does not read from the disposed list.
            using (dataList)
            {
                return GetAttributesFromDataList(dataList);
            }
        }

        private static IQueryable<ScreenAttribute> GetAttributesFromDataList(Calrevel.Data.DCList attributeList)
        {
            var attributes = new List<ScreenAttribute>();
            while (attributeList.MoveNext())
            {
                var attribute = new ScreenAttribute();
                LoadAttributeFromDataList(attributeList, attribute);
                attributes.Add(attribute);
            }
            return attributes.AsQueryable();
        }

        private static void LoadAttributeFromDataList(Calrevel.Data.DCList attributeList, ScreenAttribute attribute)
        {
            attribute.ShortName = (string)attributeList.FieldValue("Attrib_strShortName");
            attribute.CinemaId = (string)attributeList.FieldValue("Cinema_strID");
            // Values are read with FieldValue, with no fallback, and cast directly to string and
            // byte.
            attribute.ScreenNumber = (byte)attributeList.FieldValue("Screen_bytNum");
        }
    }
}
