/*
 * Reads sales profiles from dbo.tblSalesProfile through the injected DCEngine: all of them, all
 * for one cinema, or the single profile matching a profile number and cinema. The filtered queries
 * append a WHERE clause to the shared base SQL. Every query throws ApplicationException when
 * GetList fails and maps each row to a SalesProfile inside a using block, so rows are copied out
 * before the list is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SalesProfileRepository : ISalesProfileRepository
    {
        private const string Sql = "SELECT * FROM dbo.tblSalesProfile";
        private readonly Data.DCEngine _data;

        public SalesProfileRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<SalesProfile> GetAll()
        {
            DCList salesProfileList = null;

            if (_data.GetList(Sql, ref salesProfileList) == false)
            {
                throw new ApplicationException(
                    "Could not load list of sales profiles. Consult DCEngine error logs for details");
            }

            using (salesProfileList)
            {
                return GetSalesProfilesFromDataList(salesProfileList);
            }
        }

        public IEnumerable<SalesProfile> GetByCinemaId(string cinemaId)
        {
            DCList salesProfileList = null;
            string sql = string.Format("{0} WHERE Cinema_strID = {1}", Sql, Data.DCEngine.SQLServerStr(cinemaId));
            if (!_data.GetList(sql, ref salesProfileList))
            {
                throw new ApplicationException("Could not load list of sales profiles. Consult DCEngine error logs for details");
            }
            using (salesProfileList)
            {
                return GetSalesProfilesFromDataList(salesProfileList);
            }
        }

        /// <summary>
        /// Throws when no row matches the pair; if several rows match, the first one read is
        /// returned. The integer ID is formatted directly while the cinema ID goes through
        /// SQLServerStr, so profile 7 gives "... WHERE SalesProfile_intID = 7 AND Cinema_strID = "
        /// followed by that result.
        /// </summary>
        public SalesProfile GetBySalesProfileId(int salesProfileId, string cinemaId)
        {
            string sql = string.Format("{0} WHERE SalesProfile_intID = {1} AND Cinema_strID = {2}", 
                Sql, salesProfileId, Data.DCEngine.SQLServerStr(cinemaId));
            DCList salesProfileList = null;
            if (!_data.GetList(sql, ref salesProfileList))
            {
                throw new ApplicationException("Could not load list of sales profiles. Consult DCEngine error logs for details");
            }
            using (salesProfileList)
            {
                var salesProfiles = GetSalesProfilesFromDataList(salesProfileList);
                // An empty result uses the same message as a failed query, so a missing profile
                // and a load failure surface as the same ApplicationException text.
                if (!salesProfiles.Any())
                {
                    throw new ApplicationException("Could not load list of sales profiles. Consult DCEngine error logs for details");
                }
                return salesProfiles.First();
            }
        }

        private IQueryable<SalesProfile> GetSalesProfilesFromDataList(DCList salesProfileList)
        {
            var salesProfiles = new List<SalesProfile>();
            while (salesProfileList.MoveNext())
            {
                var salesProfile = GetSalesProfileFromDataList(salesProfileList);
                salesProfiles.Add(salesProfile);
            }
            return salesProfiles.AsQueryable();
        }

        /// <summary>
        /// Builds one SalesProfile from the current row. The profile number is cast straight to int
        /// and the advance booking rule ID to int?, and AdvanceBookingRule itself is not set here.
        /// </summary>
        private SalesProfile GetSalesProfileFromDataList(DCList salesProfileList)
        {
            var salesProfile = new SalesProfile
            {
                CinemaId = (string)salesProfileList.FieldValueNoNull("Cinema_strID"),
                SalesProfileId = (int)salesProfileList.FieldValue("SalesProfile_intID"),
                AdvanceBookingRuleId = (int?) salesProfileList.FieldValueNoNull("AdvBookRule_intID")
            };
            return salesProfile;
        }
    }
}
