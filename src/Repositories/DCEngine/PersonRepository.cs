/*
 * Reads person records from tblPerson through the injected DCEngine, either all of them or only
 * those whose codes are in a given set. Both queries throw ApplicationException when GetList
 * fails. Otherwise they copy every row into Person objects before the using block disposes the
 * DCList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class PersonRepository : IPersonRepository
    {
        private readonly Data.DCEngine _data;

        public PersonRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<Person> GetAll()
        {
            DCList personList = null;

            if (_data.GetList("SELECT * FROM tblPerson", ref personList) == false)
            {
                throw new ApplicationException(
                    "Could not load list of Persons. Consult DCEngine error logs for details");
            }

            using (personList)
            {
                return GetPersonsFromDataList(personList);
            }
        }

        public IEnumerable<Person> GetPeopleWithIds(IEnumerable<string> ids)
        {
            // An empty ID set returns an empty list without querying, because joining no IDs would
            // leave an "IN ()" clause with nothing inside.
            if (!ids.Any())
            {
                return new List<Person>();
            }

            // Each ID goes through SQLServerStr and the results are joined with commas, so ids
            // "A1" and "B2" yield IN (x,y), where x and y are those two results. Duplicate IDs are
            // passed through as they are.
            var peopleIdsCommaDelimited = string.Join(",", ids.Select(Data.DCEngine.SQLServerStr));
            var sql = string.Format("SELECT * FROM tblPerson WHERE Person_strCode IN ({0})", peopleIdsCommaDelimited);

            DCList personList = null;

            if (_data.GetList(sql, ref personList) == false)
            {
                throw new ApplicationException(
                    "Could not load list of Persons. Consult DCEngine error logs for details");
            }

            using (personList)
            {
                return GetPersonsFromDataList(personList);
            }
        }

        /// <summary>
        /// Copies every remaining row into a List before returning it as an in-memory IQueryable.
        /// </summary>
        private static IQueryable<Person> GetPersonsFromDataList(DCList dataList)
        {
            List<Person> persons = new List<Person>();
            while (dataList.MoveNext())
            {
                var person = new Person();
                GetPersonFromDataList(dataList, person);
                persons.Add(person);
            }
            return persons.AsQueryable();
        }

        private static void GetPersonFromDataList(DCList dataList, Person person)
        {
            person.ID = (String)dataList.FieldValue("Person_strCode");
            person.FirstName = (String)dataList.FieldValueNoNull("Person_strFirstName");
            person.LastName = (String)dataList.FieldValueNoNull("Person_strLastName");
            person.UrlToDetails = (String)dataList.FieldValueNoNull("Person_strUrlToDetails");
        }
    }
}
