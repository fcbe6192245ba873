/*
 * Loads every advertising profile row through DCEngine and maps each one into an
 * AdvertisingProfile, throwing when the query fails so that callers never get an empty list in
 * place of an error.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.DCEngine
{
    public class AdvertisingProfileRepository : IAdvertisingProfileRepository

    {
        private readonly Data.DCEngine _data;

        public AdvertisingProfileRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<AdvertisingProfile> GetAll()
        {
            DCList advertisingProfileList = null;
            var sql = "SELECT * FROM tblAdvertisingProfile";
            var loaded = _data.GetList(sql, out advertisingProfileList);

            if (!loaded)
            {
                throw new System.ApplicationException("Could not load list of AdvertisingProfiles. Consult DCEngine error logs for details");
            }

            using (advertisingProfileList)
            {
                // The mapped list is built completely inside the using block, so disposing the
                // DCList afterwards leaves the returned queryable intact.
                return GetEntitiesFromDataList(advertisingProfileList);
            }
        }

        private static IQueryable<AdvertisingProfile> GetEntitiesFromDataList(DCList dataList)
        {
            var advertisingProfiles = new List<AdvertisingProfile>();
            // One AdvertisingProfile is created for each row, in the order the query returns the
            // rows.
            while (dataList.MoveNext())
            {
                var profile = new AdvertisingProfile();
                GetEntityFromDataList(dataList, profile);
                advertisingProfiles.Add(profile);
            }
            return advertisingProfiles.AsQueryable();

        }

        private static void GetEntityFromDataList(DCList dataList, AdvertisingProfile profile)
        {
            profile.Id = dataList.FieldValue("AdvertProfile_intId");
            profile.Description = dataList.FieldValueNoNull("AdvertProfile_strDescription");
            // The mobile flag is true only for the exact string "Y"; "N", a lowercase "y" or any
            // other value gives false.
            profile.IsForMobile = (string) dataList.FieldValueNoNull("AdvertProfile_strMobilePhone", "N") == "Y";
            profile.Hopk = dataList.FieldValueNoNull("HOPK");
        }
    }
}
