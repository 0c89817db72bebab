/*
 * Stores Report rows in SQLite. The constructor makes sure the table exists, every load calls
 * Deserialize on each row, and every save calls Serialize before writing.
 */
using System.Collections.Generic;
using System.Linq;
using Ace.Model;
using SQLite;

namespace Ace.Api
{
    public class DataService : IDataService
    {
        private readonly SQLiteConnection _connection;

        public DataService(SQLiteConnection connection)
        {
            _connection = connection;

            _connection.CreateTable<Report>();
        }

        public List<Report> LoadReports()
        {
            var reports = _connection.Table<Report>().ToList();

            foreach (var report in reports) {
                report.Deserialize();
            }

            return reports;
        }

        public void Save(Report report)
        {
            report.Serialize();
            // InsertOrReplace overwrites a row with the same primary key instead of adding a
            // duplicate.
            _connection.InsertOrReplace(report);
        }

        public void DeleteReport(Report report)
        {
            _connection.Delete(report);
        }
    }
}
