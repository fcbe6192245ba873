/*
 * Loads every row of tblCinemaSiteGroupLink and maps each to a SiteGroupCinemaLink that pairs a
 * cinema id with a site group code. A failed query throws ApplicationException, and an empty table
 * gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Repository;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SiteGroupCinemaLinkRepository : IGetAllRepository<SiteGroupCinemaLink>
    {
        private readonly Calrevel.Data.DCEngine _data;

        public SiteGroupCinemaLinkRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<SiteGroupCinemaLink> GetAll()
        {
            DCList dataList = null;
            if (!_data.GetList("SELECT * FROM tblCinemaSiteGroupLink", ref dataList))
            {
                throw new ApplicationException("Could not load list of SiteGroupLinks. Consult DCEngine error logs for details");
            }

            // Every row is copied into a List before the DCList is disposed, so the returned
            // IQueryable does not read from the disposed list.
            using (dataList)
            {
                return GetSiteGroupLinksFromDataList(dataList);
            }
        }

        private static IQueryable<SiteGroupCinemaLink> GetSiteGroupLinksFromDataList(DCList dataList)
        {
            var siteGroupLinks = new List<SiteGroupCinemaLink>();
            while (dataList.MoveNext())
            {
                var siteGroupLink = new SiteGroupCinemaLink();
                GetSiteGroupLinkFromDataList(dataList, siteGroupLink);
                siteGroupLinks.Add(siteGroupLink);
            }
            return siteGroupLinks.AsQueryable();
        }

        /// <summary>
        /// Fills the given object from the list's current row rather than returning a new one. Both
        /// fields use null as the fallback passed to FieldValueNoNull.
        /// </summary>
        private static void GetSiteGroupLinkFromDataList(DCList dataList, SiteGroupCinemaLink siteGroupCinemaLink)
        {
            siteGroupCinemaLink.CinemaId = (string)dataList.FieldValueNoNull("Cinema_strID", null);
            siteGroupCinemaLink.SiteGroupId = (string)dataList.FieldValueNoNull("CinSiteGroup_strCode", null);
        }
    }
}
