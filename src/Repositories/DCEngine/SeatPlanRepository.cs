/*
 * Reads the seat plans stored for one cinema. GetSeatPlansForCinema builds the query, GetSeatPlans
 * yields one record per row as the caller enumerates, and GetSeatPlan maps a single row.
 */
using System.Collections.Generic;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SeatPlanRepository : ISeatPlanRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public SeatPlanRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IEnumerable<SeatPlanData> GetSeatPlansForCinema(string cinemaId)
        {
            string sql = string.Format(@"
                                        SELECT * 
                                        FROM tblSeatPlan 
                                        WHERE Cinema_strID = {0}", Calrevel.Data.DCEngine.SQLServerStr(cinemaId));

            return GetSeatPlans(sql);
        }

        /// <summary>
        /// As an iterator, this runs no SQL until it is enumerated. The reader stays open while the
        /// caller walks the rows and is disposed at the end or when the enumerator is disposed.
        /// Every new enumeration reruns the query.
        /// </summary>
        private IEnumerable<SeatPlanData> GetSeatPlans(string sql)
        {
            using (var reader = _data.OpenReader(sql))
            {
                while (reader.Read())
                {
                    yield return GetSeatPlan(reader);
                }
            }
        }

        private static SeatPlanData GetSeatPlan(IDCDataReader reader)
        {
            // IsDefaultLayout is true only when the column holds Y in either case.
            return new SeatPlanData
            {
                CinemaId = reader.GetString("Cinema_strID"),
                ScreenNumber = reader.GetByte("Screen_bytNum"),
                ScreenLayoutId = reader.GetInt32("ScreenL_intId"),
                SeatLayoutData = reader.GetString("SeatPlan_strLayoutData", null),
                IsDefaultLayout =  reader.GetString("SeatPlan_strIsDefaultLayout", "").Equals("Y", System.StringComparison.OrdinalIgnoreCase)
            };
        }
    } 
}
