/*
 * Loads every row of tblCinemaSiteGroup and maps each to a SiteGroup with its code, name, area
 * code and client id. A failed query throws ApplicationException, and all rows are copied into a
 * List before the DCList is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Exceptions;
using Calrevel.Web.Repository;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SiteGroupRepository : IGetAllRepository<SiteGroup>
    {
        private readonly Calrevel.Data.DCEngine _data;

        public SiteGroupRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<SiteGroup> GetAll()
        {
            DCList dataList = null;
            if (!_data.GetList("SELECT * FROM tblCinemaSiteGroup", ref dataList))
            {
                throw new ApplicationException("Could not load list of SiteGroups. Consult DCEngine error logs for details");
            }

            using (dataList)
            {
                return GetSiteGroupsFromDataList(dataList);
            }
        }

        private static IQueryable<SiteGroup> GetSiteGroupsFromDataList(DCList dataList)
        {
            var siteGroups = new List<SiteGroup>();
            // MoveNext advances to each row in turn, and each row gets a new SiteGroup that
            // GetSiteGroupFromDataList fills in place.
            while (dataList.MoveNext())
            {
                var siteGroup = new SiteGroup();
                GetSiteGroupFromDataList(dataList, siteGroup);
                siteGroups.Add(siteGroup);
            }
            return siteGroups.AsQueryable();
        }

        /// <summary>
        /// The code column is read with FieldValue and no fallback, while name, area code and
        /// client id pass null as the FieldValueNoNull fallback.
        /// </summary>
        private static void GetSiteGroupFromDataList(DCList dataList, SiteGroup siteGroup)
        {
            siteGroup.ID = (string)dataList.FieldValue("CinSiteGroup_strCode");
            siteGroup.Name = (string)dataList.FieldValueNoNull("CinSiteGroup_strName", null);
            siteGroup.AreaCode = (string)dataList.FieldValueNoNull("CinSiteGroup_strAreaCode", null);
            siteGroup.ClientId = (string)dataList.FieldValueNoNull("Client_strId", null);
        }
    }
}
