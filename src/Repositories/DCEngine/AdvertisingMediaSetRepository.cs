/*
 * Loads every advertising media set row through the DCEngine data layer and maps each row into an
 * AdvertisingMediaSet, throwing when the list cannot be loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.DCEngine
{
    //This class is non-caching by design
    public class AdvertisingMediaSetRepository : IAdvertisingMediaSetRepository
    {
        private readonly Data.DCEngine _data;

        public AdvertisingMediaSetRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<AdvertisingMediaSet> GetAll()
        {
            DCList mediaSetsList = null;
            var sql = "SELECT * FROM tblAdvertisingMediaSet";
            // GetList reports success through its return value and hands the rows back through the
            // out parameter.
            var loaded = _data.GetList(sql, out mediaSetsList);

            if (!loaded)
            {
                throw new System.ApplicationException("Could not load list of AdvertisingMediaSets. Consult DCEngine error logs for details");
            }

            // All rows are copied into a List before the using block disposes the DCList, so the
            // returned queryable does not read from the disposed list.
            using (mediaSetsList)
            {
                return GetEntitiesFromDataList(mediaSetsList);
            }
        }

        private static IQueryable<AdvertisingMediaSet> GetEntitiesFromDataList(DCList dataList)
        {
            var advertisingMediaSets = new List<AdvertisingMediaSet>();
            // MoveNext advances one row per pass, and the loop stops after the last row, so an
            // empty table gives an empty result.
            while (dataList.MoveNext())
            {
                var mediaSet = new AdvertisingMediaSet();
                GetEntityFromDataList(dataList, mediaSet);
                advertisingMediaSets.Add(mediaSet);
            }
            return advertisingMediaSets.AsQueryable();

        }

        private static void GetEntityFromDataList(DCList dataList, AdvertisingMediaSet mediaSet)
        {
            mediaSet.Id = dataList.FieldValue("AdvertMediaSet_intId");
            // Media_strCode is converted to a string explicitly, while the other fields are
            // assigned from the data list values as they are.
            mediaSet.MediaSetCode = Convert.ToString(dataList.FieldValueNoNull("Media_strCode"));
            mediaSet.AdvertisingProfileId = dataList.FieldValueNoNull("AdvertProfile_intId");
            mediaSet.Hopk = dataList.FieldValueNoNull("HOPK");
            mediaSet.URL = dataList.FieldValueNoNull("MediaSet_strURL");
        }
    }
}
