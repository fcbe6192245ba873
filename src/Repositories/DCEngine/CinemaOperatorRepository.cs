/*
 * Reads cinema operators from tblCinema_Operator through DCEngine: all rows, the rows for one
 * cinema, or the row for one cinema and operator code. Each public method builds SQL text with its
 * arguments passed through DCEngine.SQLServerStr, runs it with GetList, and throws if GetList
 * returns false. The resulting DCList goes to GetOperatorsFromDataList, which advances it with
 * MoveNext and maps each row through LoadOperatorFromDataList.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class CinemaOperatorRepository : ICinemaOperatorRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public CinemaOperatorRepository(Calrevel.Data.DCEngine dbEngine)
        {
            _data = dbEngine;
        }

        public IEnumerable<CinemaOperator> GetOperatorsByCinemaId(string cinemaId)
        {
            var query = "SELECT * FROM tblCinema_Operator WHERE Cinema_strID = " + Calrevel.Data.DCEngine.SQLServerStr(cinemaId);

            DCList operatorList = null;

            var success = _data.GetList(query, ref operatorList);

            if (!success)
            {
                throw new System.Exception("Could not load list of Cinema Operators. Consult DCEngine error logs for details");
            }

            // GetOperatorsFromDataList fills a List before returning, so every row has been read
            // before this using block disposes the DCList.
            using (operatorList)
            {
                return GetOperatorsFromDataList(operatorList);
            }
        }

        public CinemaOperator GetCinemaOperatorByCinemaIdAndOperatorCode(string cinemaId, string operatorCode)
        {
            var query = string.Format("SELECT * FROM tblCinema_Operator WHERE Cinema_strID = {0} and CinOperator_strCode = {1}", Calrevel.Data.DCEngine.SQLServerStr(cinemaId), Calrevel.Data.DCEngine.SQLServerStr(operatorCode));   

            DCList operatorList = null;

            var success = _data.GetList(query, ref operatorList);

            if (!success)
            {
                throw new System.Exception("Could not load Cinema Operator. Consult DCEngine error logs for details");
            }

            using (operatorList)
            {
                // SingleOrDefault returns null when no row matches and throws when more than one
                // row has the same cinema and operator code.
                return GetOperatorsFromDataList(operatorList).SingleOrDefault();
            }
        }

        /// <summary>
        /// Reads forward only; each MoveNext that returns true yields one new CinemaOperator, and
        /// an empty result gives an empty list.
        /// </summary>
        private static IEnumerable<CinemaOperator> GetOperatorsFromDataList(DCList operatorList)
        {
            var cinemaOperators = new List<CinemaOperator>();

            while (operatorList.MoveNext())
            {
                var cinemaOperator = new CinemaOperator();
                LoadOperatorFromDataList(operatorList, cinemaOperator);
                cinemaOperators.Add(cinemaOperator);
            }

            return cinemaOperators;
        }

        /// <summary>
        /// ID and OperatorCode are both filled from CinOperator_strCode. IsDefault is true only
        /// when the value is exactly "Y", so any other text or null gives false.
        /// </summary>
        private static void LoadOperatorFromDataList(DCList operatorList, CinemaOperator cinemaOperator)
        {
            cinemaOperator.ID = (string)operatorList.FieldValue("CinOperator_strCode");
            cinemaOperator.OperatorCode = (string)operatorList.FieldValue("CinOperator_strCode");
            cinemaOperator.LongName = (string)operatorList.FieldValue("CinOperator_strName");
            cinemaOperator.ShortName = (string)operatorList.FieldValue("CinOperator_strShortName");
            cinemaOperator.CinemaId = (string) operatorList.FieldValue("Cinema_strID");
            cinemaOperator.IsDefault = (string)operatorList.FieldValue("CinOperator_strIsDefault") == "Y";
            cinemaOperator.HoOperatorCode = (string)operatorList.FieldValue("CinOperator_strHOOperatorCode");
            // The HO operator code is trimmed after it is read, and a null value stays null
            // instead of throwing on Trim.
            cinemaOperator.HoOperatorCode = cinemaOperator.HoOperatorCode != null ? cinemaOperator.HoOperatorCode.Trim() : null;
        }

        public IQueryable<CinemaOperator> GetAll()
        {
            var query = "SELECT * FROM tblCinema_Operator";
            DCList operatorList = null;

            var success = _data.GetList(query, ref operatorList);

            if (!success)
            {
                throw new System.Exception("Could not load list of Attributes. Consult DCEngine error logs for details");
            }

            using (operatorList)
            {
                // AsQueryable wraps a list that has already been built, so any further query
                // operators run in memory.
                return GetOperatorsFromDataList(operatorList).AsQueryable();
            }
        }
    }
}
