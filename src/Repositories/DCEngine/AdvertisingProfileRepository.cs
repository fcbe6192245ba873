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

        /// <summary>
        /// Reads every advertising profile on each call; throws when the list cannot be loaded.
        /// </summary>
        public IQueryable<AdvertisingProfile> GetAll()
        {
            DCList advertisingProfileList = null;
            var sql = "SELECT * FROM tblAdvertisingProfile";
            var loaded = _data.GetList(sql, out advertisingProfileList);

            if (!loaded)
            {
                throw new System.ApplicationException("Could not load list of AdvertisingProfiles. Consult DCEngine error logs for details");
            }

            // Entities are fully built before disposal, so the returned query stays usable.
            using (advertisingProfileList)
            {
                return GetEntitiesFromDataList(advertisingProfileList);
            }
        }

        private static IQueryable<AdvertisingProfile> GetEntitiesFromDataList(DCList dataList)
        {
            var advertisingProfiles = new List<AdvertisingProfile>();
            while (dataList.MoveNext())
            {
                var person = new AdvertisingProfile();
                GetEntityFromDataList(dataList, person);
                advertisingProfiles.Add(person);
            }
            return advertisingProfiles.AsQueryable();

        }

        private static void GetEntityFromDataList(DCList dataList, AdvertisingProfile person)
        {
            person.Id = dataList.FieldValue("AdvertProfile_intId");
            person.Description = dataList.FieldValueNoNull("AdvertProfile_strDescription");
            // A missing mobile flag counts as "N"; only an exact "Y" marks the profile as for
            // mobile.
            person.IsForMobile = (string) dataList.FieldValueNoNull("AdvertProfile_strMobilePhone", "N") == "Y";
            person.Hopk = dataList.FieldValueNoNull("HOPK");
        }
    }
}
